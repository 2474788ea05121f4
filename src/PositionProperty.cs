/*
 * Groups Tekla parts by their integer POSITION user attribute, matches the groups against search
 * text, builds a filter for the chosen groups and writes a group's value back to a part. GetParts
 * produces the sorted PartData entries that ContainsValue and GetPropertyFilter then work on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenraVik.GenericViewer;
using Tekla.Structures.Filtering;
using System.Windows.Interop;
using Tekla.Structures.Dialog;
using Tekla.Structures.Filtering.Categories;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;

class PositionProperty : GenericProperty
{
    public override string PropertyId
    {
        get { return "POSITION"; }
    }

    public override string PropertyName => cs_net_lib.Loc.Localization.GetText ("Position");

    /// <summary>
    /// The value's text is prefix-matched; a row without a value goes to the base rule.
    /// </summary>
    public override bool ContainsValue(PartData part, string value)
    {
        if(value != null && part.DataString is string str)
        {
            // Each space-separated token is tried as a prefix, and the first hit wins. Example: "1
            // 20" against "205" fails on 1, then matches on 20. Text of only spaces yields no
            // tokens and returns false.
            foreach (var item in value.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries))
            {
                if (str.StartsWith(item) || str == item)
                    return true;
            }

            return false;
        }

        return base.ContainsValue(part, value);
    }

    public override List<PartData> GetParts(ModelObjectEnumerator selector)
    {
        var returnList = new List<PartData>();

        foreach (ModelObject part in selector)
        {
            var i = 0;
            // Objects that lack the attribute are skipped.
            if (!part.GetUserProperty(PropertyId, ref i))
                continue;

            if (IsAssignableFrom(part, new[] { typeof(Part) }))
            {
                // Entries are compared by casting Data to int, so each entry's Data must hold an
                // int. Example: values 3, 1, 3 give two entries, which after sorting are 1 with
                // one object and 3 with two.
                if (returnList.Any(p => (int)p.Data == i))
                    returnList.First(p => (int)p.Data == i).TeklaObjects.Add(part);
                else
                    returnList.Add(new PartData(this, part));
            }
        }

        return returnList.OrderBy(p => (int)p.Data).ToList();
    }

    public override BinaryFilterExpressionCollection GetPropertyFilter(List<PartData> parts)
    {
        var binaryFilterExpressionCollection = new BinaryFilterExpressionCollection();
        var selectedItems = parts.Where(p => p.IsSelected).ToList();

        // An exception ends the loop, and the expressions added before it are returned.
        try
        {
            foreach (var item in selectedItems)
            {
                binaryFilterExpressionCollection.Add(new BinaryFilterExpressionItem(
                    new BinaryFilterExpression(new Tekla.Structures.Filtering.Categories.PartFilterExpressions.CustomNumber(PropertyId), NumericOperatorType.IS_EQUAL, new NumericConstantFilterExpression((int)item.Data)), 
                    BinaryFilterOperatorType.BOOLEAN_OR));
            }
        }
        catch (Exception e)
        {
            e.ToString();
        }

        return binaryFilterExpressionCollection;
    }

    public override object GetPropertyValue(ModelObject modelObject)
    {
        var i = 0;
        // The call's result is ignored, so this returns 0 unless the call writes a value.
        modelObject.GetUserProperty(PropertyId, ref i);


        return i;
    }

    public override void UpdateOnChange(ModelObject modelObject, PartData part)
    {
        // Only Part objects are written; any other object is left unchanged.
        if (IsAssignableFrom(modelObject, new[] { typeof(Part) }))
        {
            modelObject.SetUserProperty(PropertyId, (int)part.Data);
        }
    }
}
