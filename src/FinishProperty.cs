/*
 * Lets the viewer group, search, filter and edit model parts by their finish text. GetParts reads
 * each object's finish through GetPropertyValue and collects objects with equal finish strings
 * into one PartData group, sorted by that string. ContainsValue matches search text against a
 * group's value, and GetPropertyFilter turns the selected groups into finish-equality terms joined
 * with OR. UpdateOnChange writes a group's value back to a model object. Finish is found by
 * reflection, so only Parts that expose a public instance Finish property take part.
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

class FinishProperty : GenericProperty
{
    public override string PropertyId => Constants.Object_Finish;

    public override string PropertyName => cs_net_lib.Loc.Localization.GetText("fenravik_PropertyFinish_Part");

    /// <summary>
    /// This is an ordinal, case-sensitive substring match: a group valued "PAINT-RED" matches "RED"
    /// but not "red", and a group whose value is not a string never matches.
    /// </summary>
    public override bool ContainsValue(PartData part, string value)
    {
        return (part.Data as string)?.Contains(value) ?? false;
    }

    public override List<PartData> GetParts(ModelObjectEnumerator selector)
    {
        List<PartData> partDataList = new List<PartData>();
        foreach (ModelObject part in selector)
        {
            string partFinishString = GetPropertyValue(part) as string;
            // Objects with no finish are dropped before the type check, because GetPropertyValue
            // returns null for them.
            if (string.IsNullOrWhiteSpace(partFinishString)) continue;
            if (!IsAssignableFrom(part, typeof(Part))) continue;
            // Finishes "A", "B", "A" give two groups: the second "A" object is appended to the
            // first group's TeklaObjects, and "B" founds a new group.
            if (partDataList.Any(e => e.Data as string == partFinishString))
            {
                partDataList.First(e => e.Data as string == partFinishString).TeklaObjects.Add(part);
                continue;
            }
            partDataList.Add(new PartData(this, part));
        }
        return partDataList.OrderBy(e => e.Data).ToList();
    }

    public override BinaryFilterExpressionCollection GetPropertyFilter(List<PartData> parts)
    {
        BinaryFilterExpressionCollection binaryFilters = new BinaryFilterExpressionCollection();
        // Only groups flagged as selected contribute, each adding one equality term joined with
        // OR, so two selected groups match parts with either finish.
        List<PartData> selectedParts = parts.Where(e => e.IsSelected).ToList();
        try
        {
            foreach (PartData part in selectedParts)
            {
                binaryFilters.Add(new BinaryFilterExpressionItem(
                    new BinaryFilterExpression(
                        new Finish(),
                        StringOperatorType.IS_EQUAL,
                        new StringConstantFilterExpression(part.DataString)
                        ),
                    BinaryFilterOperatorType.BOOLEAN_OR));
            }
        }
        catch (Exception)
        {
        }
        return binaryFilters;
    }

    public override object GetPropertyValue(ModelObject modelObject)
    {
        PropertyInfo partFinishProperty = modelObject.GetType().GetProperty("Finish", BindingFlags.Instance | BindingFlags.Public);
        string partFinishValue = null;
        if (partFinishProperty != null)
        {
            if (typeof(Part).IsAssignableFrom(modelObject.GetType()))
            {
                // Select loads the part's current attributes from the model before the reflective
                // read.
                modelObject.Select();
                partFinishValue = partFinishProperty.GetValue(modelObject) as string;
            }
        }
        if (!string.IsNullOrWhiteSpace(partFinishValue))
        {
            return partFinishValue;
        }
        return null;
    }

    public override void UpdateOnChange(ModelObject modelObject, PartData part)
    {
        PropertyInfo partFinishProperty = modelObject.GetType().GetProperty("Finish", BindingFlags.Instance | BindingFlags.Public);
        // A blank group value leaves the object untouched. Otherwise Select refreshes the object
        // before the set, and Modify writes the new finish to the model.
        if (partFinishProperty != null && !string.IsNullOrWhiteSpace(part.Data as string))
        {
            if (!IsAssignableFrom(modelObject, typeof(Part))) return;
            modelObject.Select();

            partFinishProperty.SetValue(modelObject, part.Data as string);
            modelObject.Modify();
        }
    }
}
