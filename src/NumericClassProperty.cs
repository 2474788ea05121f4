/*
 * Lets the viewer group, search, filter and edit parts and reinforcement by their class number.
 * The class is read by reflection from a public Class property, either int or string, and is
 * always carried as a string. That lets GetParts group equal values like the other properties,
 * sorted by that string. Search compares whole numbers instead of substrings. GetPropertyFilter
 * builds numeric equality terms for the part category and, when reinforcement is present, for the
 * reinforcing-bar category. UpdateOnChange converts the group string back to the property's type
 * before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using cs_net_lib;
using FenraVik.GenericViewer;
using Tekla.Structures.Filtering;
using static Tekla.Structures.Filtering.Categories.PartFilterExpressions;
using Tekla.Structures.Model;

class NumericClassProperty : GenericProperty
{
    public override string PropertyId => Constants.Object_Class;

    public override string PropertyName => cs_net_lib.Loc.Localization.GetText("fenravik_PropertyClass_Part");

    /// <summary>
    /// This is exact numeric equality rather than a substring match. Group "10" matches "010" and "
    /// 10", since int.TryParse accepts leading zeros and surrounding whitespace, but it does not
    /// match "1". A non-numeric group or search text gives false.
    /// </summary>
    public override bool ContainsValue(PartData part, string value)
    {
        int partClassAsInt = 0;
        if (!(part.Data is string partClassString && int.TryParse(partClassString, out partClassAsInt)))
        {
            return false;
        }
        if (!int.TryParse(value, out int valueClassAsInt))
        {
            return false;
        }
        return valueClassAsInt == partClassAsInt;
    }

    public override List<PartData> GetParts(ModelObjectEnumerator selector)
    {
        List<PartData> partDataList = new List<PartData>();
        foreach (ModelObject part in selector)
        {
            string partClassString = GetPropertyValue(part) as string;
            if (string.IsNullOrWhiteSpace(partClassString)) continue;
            // Parts and Reinforcement both qualify, and any other object with a Class property is
            // skipped.
            if (!IsAssignableFrom(part, typeof(Reinforcement), typeof(Part))) continue;
            if (partDataList.Any(e => e.Data as string == partClassString))
            {
                partDataList.First(e => e.Data as string == partClassString).TeklaObjects.Add(part);
                continue;
            }
            partDataList.Add(new PartData(this, part));
        }
        // Ordering is by string, not by number, so classes "2", "9", "10" come out as "10", "2",
        // "9".
        return partDataList.OrderBy(e => e.Data).ToList();
    }

    public override BinaryFilterExpressionCollection GetPropertyFilter(List<PartData> parts)
    {
        BinaryFilterExpressionCollection binaryFilters = new BinaryFilterExpressionCollection();
        List<PartData> selectedParts = parts.Where(e => e.IsSelected).ToList();
        try
        {
            // A group whose class is not a whole number has no numeric filter term; the others keep theirs.
            foreach (PartData part in selectedParts.Where(e => int.TryParse(e.DataString, out _)))
            {
                // The class is compared numerically, so the constant is the parsed integer rather
                // than the group string.
                binaryFilters.Add(new BinaryFilterExpressionItem(
                    new BinaryFilterExpression(
                        new Class(),
                        NumericOperatorType.IS_EQUAL,
                        new NumericConstantFilterExpression(int.Parse(part.DataString))
                        ), 
                    BinaryFilterOperatorType.BOOLEAN_OR));

                // A group holding any Reinforcement adds a second term in the reinforcing-bar
                // category. Selected classes 3 (parts only) and 5 (with rebar) give three terms
                // joined with OR.
                if (part.TeklaObjects.Any(e => e is Reinforcement))
                {
                    binaryFilters.Add(new BinaryFilterExpressionItem(
                        new BinaryFilterExpression(
                            new Tekla.Structures.Filtering.Categories.ReinforcingBarFilterExpressions.Class(),
                            NumericOperatorType.IS_EQUAL,
                            new NumericConstantFilterExpression(int.Parse(part.DataString))
                            ),
                        BinaryFilterOperatorType.BOOLEAN_OR));
                }
            }
        }
        catch (Exception)
        {
        }
        return binaryFilters;
    }

    public override object GetPropertyValue(ModelObject modelObject)
    {
        PropertyInfo partClassProperty = modelObject.GetType().GetProperty("Class", BindingFlags.Instance | BindingFlags.Public);
        string partClassValue = null;
        if (partClassProperty != null)
        {
            modelObject.Select();
            // Only int and string property types are read, and any other type leaves the value
            // null. An int class of 0 becomes "0", which is not blank, so it still forms a group.
            if (partClassProperty.PropertyType == typeof(int))
            {
                partClassValue = ((int)partClassProperty.GetValue(modelObject)).ToString();
            }
            else if (partClassProperty.PropertyType == typeof(string))
            {
                partClassValue = partClassProperty.GetValue(modelObject) as string;
            }
        }
        if (!string.IsNullOrWhiteSpace(partClassValue))
        {
            return partClassValue;
        }
        return null;
    }

    public override void UpdateOnChange(ModelObject modelObject, PartData part)
    {
        PropertyInfo partClassProperty = modelObject.GetType().GetProperty("Class", BindingFlags.Instance | BindingFlags.Public);
        if (partClassProperty != null && !string.IsNullOrWhiteSpace(part.Data as string))
        {
            if (!IsAssignableFrom(modelObject, typeof(Reinforcement), typeof(Part))) return;
            modelObject.Select();

            // The group string is converted to the property's own type: it is parsed for an int
            // property and written unchanged for a string property. Modify then saves the change.
            if (partClassProperty.PropertyType == typeof(int))
            {
                partClassProperty.SetValue(modelObject, int.Parse(part.Data as string));
            }
            else if (partClassProperty.PropertyType == typeof(string))
            {
                partClassProperty.SetValue(modelObject, part.Data as string);
            }
            modelObject.Modify();
        }
    }
}
