/*
 * Groups Tekla parts and reinforcement by the value of a user-defined attribute. Initialize names
 * the attribute, either from its argument or from a dialog. GetUserAttributeValue reads the
 * attribute as a string, an integer or a double, so a group's Data can hold any of these three
 * types. GetParts builds the sorted groups, and ContainsValue searches their text.
 * GetPropertyFilter turns the selected groups into OR-joined equality expressions for parts and,
 * when needed, for reinforcing bars, and UpdateOnChange writes a group's value onto an object.
 * Every member reads UserAttributeName, which stays empty until Initialize sets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using FenraVik.GenericViewer;
using Tekla.Structures.Dialog;
using Tekla.Structures.Filtering;
using Tekla.Structures.Filtering.Categories;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;

class UserAttributeProperty : GenericProperty
{
    /// <summary>
    /// PropertyId is fixed, but reads, filters and writes all use UserAttributeName.
    /// </summary>
    public override string PropertyId => "NAME";

    public override string PropertyName => cs_net_lib.Loc.Localization.GetText ("Name");

    private string _userAttributeName = string.Empty;
    public override string UserAttributeName { get => _userAttributeName; set => _userAttributeName = value; }

    public override bool ContainsValue(PartData part, string value)
    {
        // Only string Data is matched here, with each space-separated token tried as a prefix;
        // integer and double groups go to the base rule. Example: "ab x" matches "xyz" through the
        // token x.
        if(value != null && part.Data is string str)
        {
            foreach (var item in value.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries))
                if (str.StartsWith(item) || str == item)
                    return true;
            return false;
        }
        return base.ContainsValue(part, value);
    }

    public override List<PartData> GetParts(ModelObjectEnumerator selector)
    {
        var returnList = new List<PartData>();

        foreach (ModelObject part in selector)
        {
            object propertyObject = GetUserAttributeValue(UserAttributeName, part);

            // Blank strings, and objects that are neither Reinforcement nor Part, are dropped like
            // missing values, so no group has empty text.
            if (propertyObject is string str && string.IsNullOrWhiteSpace(str))
                propertyObject = null;
            else if (!IsAssignableFrom(part, new[] { typeof(Reinforcement), typeof(Part) }))
                propertyObject = null;

            if (propertyObject == null)
                continue;

            // Equals on boxed values puts 5 with 5 but keeps an int 5 apart from a double 5.0, and
            // compares strings case-sensitively.
            if (returnList.Any(p => Equals(p.Data, propertyObject)))
                returnList.First(p => Equals(p.Data, propertyObject)).TeklaObjects.Add(part);
            else
                returnList.Add(new PartData(this, part));
        }

        return returnList.OrderBy(p => p.Data).ToList();
    }

    public override BinaryFilterExpressionCollection GetPropertyFilter(List<PartData> parts)
    {
        var binaryFilterExpressionCollection = new BinaryFilterExpressionCollection();
        var selectedItems = parts.Where(p => p.IsSelected).ToList();

        try
        {
            foreach (var item in selectedItems)
            {
                if (item.Data is string)
                {
                    // The string constant is the value wrapped in double quotes.
                    binaryFilterExpressionCollection.Add(new BinaryFilterExpressionItem(
                        new BinaryFilterExpression(new Tekla.Structures.Filtering.Categories.PartFilterExpressions.CustomString(UserAttributeName), StringOperatorType.IS_EQUAL, new StringConstantFilterExpression("\"" + item.DataString + "\"")), 
                        BinaryFilterOperatorType.BOOLEAN_OR));

                    // A second expression in the reinforcing-bar category is added only when the
                    // group holds reinforcement, since the first uses the part category.
                    if (item.TeklaObjects.Any(e => e is Reinforcement))
                    {
                        binaryFilterExpressionCollection.Add(new BinaryFilterExpressionItem(
                            new BinaryFilterExpression(new Tekla.Structures.Filtering.Categories.ReinforcingBarFilterExpressions.CustomString(UserAttributeName), StringOperatorType.IS_EQUAL, new StringConstantFilterExpression("\"" + item.DataString + "\"")),
                            BinaryFilterOperatorType.BOOLEAN_OR));
                    }
                }
                else if (item.Data is int || item.Data is double)
                {
                    // Each number keeps its type, so int Data gets an int constant and double Data
                    // a double constant; Data of any other type adds no expression.
                    binaryFilterExpressionCollection.Add(new BinaryFilterExpressionItem(
                        new BinaryFilterExpression(new Tekla.Structures.Filtering.Categories.PartFilterExpressions.CustomNumber(UserAttributeName), NumericOperatorType.IS_EQUAL,
                            item.Data is int ? new NumericConstantFilterExpression((int)item.Data) : new NumericConstantFilterExpression((double)item.Data)),
                        BinaryFilterOperatorType.BOOLEAN_OR));

                    if (item.TeklaObjects.Any(e => e is Reinforcement))
                    {
                        binaryFilterExpressionCollection.Add(new BinaryFilterExpressionItem(
                            new BinaryFilterExpression(new Tekla.Structures.Filtering.Categories.ReinforcingBarFilterExpressions.CustomNumber(UserAttributeName), NumericOperatorType.IS_EQUAL,
                                item.Data is int ? new NumericConstantFilterExpression((int)item.Data) : new NumericConstantFilterExpression((double)item.Data)),
                            BinaryFilterOperatorType.BOOLEAN_OR));
                    }
                }
            }              
        }
        catch (Exception e)
        {
            // Any exception ends the loop, and the expressions already added are returned.
            e.ToString();
        }

        return binaryFilterExpressionCollection;
    }

    public override object GetPropertyValue(ModelObject modelObject)
    {
        return GetUserAttributeValue(UserAttributeName, modelObject);
    }

    public override void Initialize(string userDefinedAttribute)
    {
        if (string.IsNullOrWhiteSpace(userDefinedAttribute))
        {
            // With no name given, a modal InputUda dialog owned by the main frame's window handle
            // asks for one. Whatever its UserAttribute holds after it closes becomes the name,
            // even if that is blank.
            var inputUda = new InputUda();
            new WindowInteropHelper(inputUda).Owner = MainWindow.Frame.Handle;
            inputUda.ShowDialog();

            UserAttributeName = inputUda.UserAttribute;

            return;
        }

        UserAttributeName = userDefinedAttribute;
    }

    public override void UpdateOnChange(ModelObject modelObject, PartData part)
    {
        // Nothing is written without a value or an attribute name, or to objects other than Part
        // and Reinforcement.
        if (part.Data == null || string.IsNullOrWhiteSpace(UserAttributeName))
            return;

        if (!IsAssignableFrom(modelObject, new[] { typeof(Reinforcement), typeof(Part) }))
            return;

        // The setter overload follows Data's runtime type; Data of any other type writes nothing.
        if (part.Data is string)
            modelObject.SetUserProperty(UserAttributeName, (string)part.Data);
        else if (part.Data is int)
            modelObject.SetUserProperty(UserAttributeName, (int)part.Data);
        else if (part.Data is double)
            modelObject.SetUserProperty(UserAttributeName, (double)part.Data);
    }

    /// <summary>
    /// Reads all of the object's string, integer and double user properties and returns the first
    /// match in that order, so a name found in more than one table yields the string. A null name
    /// is looked up as an empty string. A null object, or a name found in no table, gives null.
    /// </summary>
    private static object GetUserAttributeValue(string userAttributeName, ModelObject modelObject)
    {
        if (userAttributeName == null)
            userAttributeName = string.Empty;

        if (modelObject == null)
            return null;

        var stringProperties = new Hashtable();
        var integerProperties = new Hashtable();
        var doubleProperties = new Hashtable();
        modelObject.GetStringUserProperties(ref stringProperties);
        modelObject.GetIntegerUserProperties(ref integerProperties);
        modelObject.GetDoubleUserProperties(ref doubleProperties);

        if (stringProperties.ContainsKey(userAttributeName))
            return (string)stringProperties[userAttributeName];

        if (integerProperties.ContainsKey(userAttributeName))
            return (int)integerProperties[userAttributeName];

        if (doubleProperties.ContainsKey(userAttributeName))
            return (double)doubleProperties[userAttributeName];

        return null;
    }
}
