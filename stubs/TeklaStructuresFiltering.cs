// Stand-in for the Tekla Structures Open API, namespaces Tekla.Structures.Filtering(.Categories) and
// Tekla.Structures.TeklaStructuresInternal.Filtering. The expressions hold what they were built with;
// the generator writes a plain readable text of the whole expression to the given path. This is not
// Tekla's own filter file format: just enough to read back what FenraVik asked a view to show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Tekla.Structures.Filtering
{
    public enum BinaryFilterOperatorType
    {
        EMPTY,
        BOOLEAN_AND,
        BOOLEAN_OR
    }

    /// <summary>
    /// Only IS_EQUAL is defined here, unlike Tekla's NumericOperatorType, which also has
    /// comparisons such as IS_NOT_EQUAL and GREATER_THAN.
    /// </summary>
    public enum NumericOperatorType
    {
        IS_EQUAL
    }

    /// <summary>
    /// Only IS_EQUAL is defined here, unlike Tekla's StringOperatorType, which also has CONTAINS,
    /// STARTS_WITH and others.
    /// </summary>
    public enum StringOperatorType
    {
        IS_EQUAL
    }

    /// <summary>
    /// Only OBJECT_GROUP_VIEW is defined here; Tekla's enum also has OBJECT_GROUP_SELECTION for
    /// selection filters.
    /// </summary>
    public enum FilterExpressionFileType
    {
        OBJECT_GROUP_VIEW
    }

    /// <summary>A category such as Part.Name reads as its name; the other expressions override ToString.</summary>
    public abstract class FilterExpression
    {
        private readonly string _category;

        protected FilterExpression(string category = null)
        {
            _category = category;
        }

        public override string ToString() => _category;
    }

    public class StringConstantFilterExpression : FilterExpression
    {
        private readonly string _value;

        public StringConstantFilterExpression(string value)
        {
            _value = value;
        }

        public override string ToString() => "\"" + _value + "\"";
    }

    public class NumericConstantFilterExpression : FilterExpression
    {
        private readonly object _value;

        public NumericConstantFilterExpression(int value)
        {
            _value = value;
        }

        public NumericConstantFilterExpression(double value)
        {
            _value = value;
        }

        public NumericConstantFilterExpression(TeklaStructuresDatabaseTypeEnum value)
        {
            _value = value;
        }

        public override string ToString() => Convert.ToString(_value, CultureInfo.InvariantCulture);
    }

    public class BinaryFilterExpression : FilterExpression
    {
        private readonly FilterExpression _left;
        private readonly Enum _operator;
        private readonly FilterExpression _right;

        public BinaryFilterExpression(FilterExpression left, NumericOperatorType op, FilterExpression right)
            : this(left, (Enum)op, right)
        {
        }

        public BinaryFilterExpression(FilterExpression left, StringOperatorType op, FilterExpression right)
            : this(left, (Enum)op, right)
        {
        }

        private BinaryFilterExpression(FilterExpression left, Enum op, FilterExpression right)
        {
            _left = left;
            _operator = op;
            _right = right;
        }

        public override string ToString() => _left + " " + _operator + " " + _right;
    }

    public class BinaryFilterExpressionItem
    {
        public BinaryFilterExpressionItem(FilterExpression expression, BinaryFilterOperatorType operatorType)
        {
            Expression = expression;
            OperatorType = operatorType;
        }

        public FilterExpression Expression { get; }
        public BinaryFilterOperatorType OperatorType { get; }
    }

    public class BinaryFilterExpressionCollection : FilterExpression
    {
        private readonly List<BinaryFilterExpressionItem> _items = new List<BinaryFilterExpressionItem>();

        public void Add(BinaryFilterExpressionItem item) => _items.Add(item);

        public override string ToString() => "(" + string.Join(" ", _items.Select(i =>
            i.OperatorType == BinaryFilterOperatorType.EMPTY ? i.Expression.ToString() : i.Expression + " " + i.OperatorType)) + ")";
    }
}

namespace Tekla.Structures.Filtering.Categories
{
    public static class PartFilterExpressions
    {
        public class Name : FilterExpression { public Name() : base("Part.Name") { } }
        public class Profile : FilterExpression { public Profile() : base("Part.Profile") { } }
        public class Material : FilterExpression { public Material() : base("Part.Material") { } }
        public class Finish : FilterExpression { public Finish() : base("Part.Finish") { } }
        public class Class : FilterExpression { public Class() : base("Part.Class") { } }
        public class CustomNumber : FilterExpression { public CustomNumber(string name) : base("Part." + name) { } }
        public class CustomString : FilterExpression { public CustomString(string name) : base("Part." + name) { } }
    }

    public static class ReinforcingBarFilterExpressions
    {
        public class Name : FilterExpression { public Name() : base("ReinforcingBar.Name") { } }
        public class Material : FilterExpression { public Material() : base("ReinforcingBar.Material") { } }
        public class Class : FilterExpression { public Class() : base("ReinforcingBar.Class") { } }
        public class CustomNumber : FilterExpression { public CustomNumber(string name) : base("ReinforcingBar." + name) { } }
        public class CustomString : FilterExpression { public CustomString(string name) : base("ReinforcingBar." + name) { } }
    }

    public static class ObjectFilterExpressions
    {
        public class Type : FilterExpression { public Type() : base("Object.Type") { } }
    }

    public static class AssemblyFilterExpressions
    {
        public class Phase : FilterExpression { public Phase() : base("Assembly.Phase") { } }
    }
}

namespace Tekla.Structures.TeklaStructuresInternal.Filtering
{
    using Tekla.Structures.Filtering;

    public static class FilterExpressionGeneratorFactory
    {
        public static FilterExpressionGenerator CreateGenerator() => new FilterExpressionGenerator();
    }

    public class FilterExpressionGenerator
    {
        /// <summary>Writes the expression's text to exactly the given path, creating its folder.</summary>
        public void Generate(FilterExpression expression, FilterExpressionFileType fileType, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, expression.ToString());
        }
    }
}
