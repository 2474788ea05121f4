/*
 * Presents the Profile of model parts as a viewer property, using the profile string as the value.
 * GetParts reads that string by reflection, keeps only objects that pass the Part type check, and
 * groups objects with equal profiles into sorted PartData entries. GetPropertyFilter joins
 * profile-equality expressions for the selected entries with OR and wraps that group in an AND
 * with an object-type test for parts. UpdateOnChange assigns a new Profile built from an entry's
 * string and commits it with Modify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures;
using Tekla.Structures.Filtering;
using Tekla.Structures.Filtering.Categories;
using Tekla.Structures.Model;
using FenraVik.GenericViewer;

class ProfileProperty : GenericProperty
{
    public override string PropertyId => nameof(Part.Profile);
    public override string PropertyName => cs_net_lib.Loc.Localization.GetText("TXT_PROFILE");

    /// <summary>
    /// string.Contains is ordinal and case-sensitive, so a search on "hea" does not find "HEA300".
    /// </summary>
    public override bool ContainsValue(PartData part, string value)
    {
        var text = part.Data as string;

        if (text == null)
            return false;

        return text.Contains(value);
    }

    public override List<PartData> GetParts(ModelObjectEnumerator selector)
    {
        List<PartData> prts = new List<PartData>();

        foreach (ModelObject mdlObject in selector)
        {
            string name = GetPropertyValue(mdlObject) as string;
            if (string.IsNullOrWhiteSpace(name))
                continue;

            if (!IsAssignableFrom(mdlObject, typeof(Part)))
                continue;

            // Objects with equal profile strings share one entry: two "HEA300" columns and one
            // "IPE200" beam give two entries.
            if (prts.Any(e => (e.Data as string) == name))
                prts.First(e => (e.Data as string) == name).TeklaObjects.Add(mdlObject);
            else
                prts.Add(new PartData(this, mdlObject));
        }

        return prts.OrderBy(e => e.Data).ToList();
    }
            
    public override BinaryFilterExpressionCollection GetPropertyFilter(List<PartData> parts)
    {
        BinaryFilterExpressionCollection filterExpColl = new BinaryFilterExpressionCollection();

        var partDatas = parts.Where(e => e.IsSelected == true).ToList();

        try
        {
            foreach (var partData in partDatas)
            {
                // The last selected entry gets EMPTY so the chain ends without a trailing
                // operator: for A, B and C it reads A OR B OR C.
                filterExpColl.Add(new BinaryFilterExpressionItem
                (
                    new BinaryFilterExpression
                    (
                        new PartFilterExpressions.Profile(),
                        StringOperatorType.IS_EQUAL,
                        new StringConstantFilterExpression(partData.DataString)
                    ), partData == partDatas.Last() ? BinaryFilterOperatorType.EMPTY : BinaryFilterOperatorType.BOOLEAN_OR
                ));
            }

            // Limits matches to objects whose database type is PART.
            var filterObjectOperator = new BinaryFilterExpression
            (
                new ObjectFilterExpressions.Type(),
                NumericOperatorType.IS_EQUAL,
                new NumericConstantFilterExpression(TeklaStructuresDatabaseTypeEnum.PART)
            );

            // Nesting gives (profile A OR profile B) AND type is PART, so the OR group is
            // evaluated as a whole before the type test.
            var filterExpIt = new BinaryFilterExpressionCollection();
            filterExpIt.Add(new BinaryFilterExpressionItem(filterExpColl, BinaryFilterOperatorType.BOOLEAN_AND));
            filterExpIt.Add(new BinaryFilterExpressionItem(filterObjectOperator, BinaryFilterOperatorType.EMPTY));

            filterExpColl = filterExpIt;
        }
        catch (Exception e) { e.ToString(); }

        return filterExpColl;
    }

    public override object GetPropertyValue(ModelObject modelObject)
    {
        var modelProperty = modelObject.GetType().GetProperty(nameof(Part.Profile), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

        if (modelProperty != null)
        {
            modelObject.Select();

            // Profile is an object, so its ProfileString supplies the text; a null Profile yields
            // null and the object is skipped.
            string val = (modelProperty.GetValue(modelObject) as Profile)?.ProfileString;

            if (!string.IsNullOrWhiteSpace(val))
                return val;
        }

        return null;
    }

    public override void UpdateOnChange(ModelObject modelObject, PartData part)
    {
        var modelProperty = modelObject.GetType().GetProperty(nameof(Part.Profile), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

        if (modelProperty != null)
        {
            if (IsAssignableFrom(modelObject, typeof(Part)))
                if(part.Data as string != null)
                {
                    modelObject.Select();
                    // The profile is replaced by a new Profile object holding the entry's string,
                    // and Modify then commits it.
                    modelProperty.SetValue(modelObject, new Profile() {ProfileString = part.Data as string });
                    modelObject.Modify();
                }                    
        }
    }
}
