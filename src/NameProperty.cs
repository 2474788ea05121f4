/*
 * Presents the Name of model objects as a viewer property. GetParts reads each object's Name by
 * reflection, keeps objects that pass the Reinforcement or Part type check, and groups objects
 * with equal names into one sorted PartData entry. GetPropertyFilter turns the selected entries
 * into name-equality expressions joined with OR, adding a reinforcing-bar name expression for
 * entries that hold reinforcement. UpdateOnChange writes an entry's name back to a model object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Filtering;
using Tekla.Structures.Filtering.Categories;
using Tekla.Structures.Model;
using FenraVik.GenericViewer;

class NameProperty : GenericProperty
{
    public override string PropertyId => nameof(Part.Name);
    public override string PropertyName => cs_net_lib.Loc.Localization.GetText("TXT_NAME");

    /// <summary>
    /// string.Contains is ordinal and case-sensitive, so "Beam" does not match "BEAM"; entries
    /// whose Data is not a string never match.
    /// </summary>
    public override bool ContainsValue (PartData part, string value)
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
            // GetPropertyValue already returns null for blank names, so this check drops objects
            // without a usable name.
            string name = GetPropertyValue(mdlObject) as string;
            if (string.IsNullOrWhiteSpace(name))
                continue;

            if (!IsAssignableFrom(mdlObject, typeof(Reinforcement), typeof(Part)))
                continue;

            // Grouping uses a linear search: three beams named "B1" and one named "C1" give two
            // entries, and the "B1" entry collects the later "B1" objects in its TeklaObjects.
            if (prts.Any(e => (e.Data as string) == name))
                prts.First(e => (e.Data as string) == name).TeklaObjects.Add(mdlObject);
            else
                prts.Add(new PartData(this, mdlObject));
        }

        // OrderBy on object Data uses the default comparer, which compares strings culture-aware.
        return prts.OrderBy(e => e.Data).ToList();
    }


    public override BinaryFilterExpressionCollection GetPropertyFilter(List<PartData> parts)
    {
        BinaryFilterExpressionCollection filterExpColl = new BinaryFilterExpressionCollection();

        // Only entries marked IsSelected contribute; with none selected an empty collection is
        // returned.
        var partDatas = parts.Where(e => e.IsSelected == true).ToList();
                            
        try
        {
            foreach(var partData in partDatas)
            {
                filterExpColl.Add(new BinaryFilterExpressionItem
                (
                    new BinaryFilterExpression
                    (
                        new PartFilterExpressions.Name(),
                        StringOperatorType.IS_EQUAL,
                        new StringConstantFilterExpression(partData.DataString)
                    ), BinaryFilterOperatorType.BOOLEAN_OR
                ));



                // Reinforcement is matched through the reinforcing-bar name category, so an entry
                // holding both parts and bars adds two expressions.
                if (partData.TeklaObjects.Any(e => e is Reinforcement))
                {
                    filterExpColl.Add(new BinaryFilterExpressionItem
                    (
                        new BinaryFilterExpression
                        (
                            new ReinforcingBarFilterExpressions.Name(),
                            StringOperatorType.IS_EQUAL,
                            new StringConstantFilterExpression(partData.DataString)
                        ), BinaryFilterOperatorType.BOOLEAN_OR
                    ));
                }
            }
        }
        catch (Exception e) { e.ToString(); }

        return filterExpColl;
    }
    public override object GetPropertyValue (ModelObject modelObject)
    {
        // The lookup is made on the runtime type, so any model object with a public instance Name
        // property works; others yield null.
        var modelProperty = modelObject.GetType().GetProperty(nameof(Part.Name), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

        if (modelProperty != null)
        {
            // Select reads the object's current state from the model before the property is read.
            modelObject.Select();
            var val = modelProperty.GetValue(modelObject) as string;
            if (!string.IsNullOrWhiteSpace(val))
                return val;
        }

        return null;
    }

    public override void UpdateOnChange(ModelObject modelObject, PartData part)
    {
        var modelProperty = modelObject.GetType().GetProperty(nameof(Part.Name), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

        if (modelProperty != null)
        {
            // Blank names are never written, so an object cannot be given an empty name here.
            if (IsAssignableFrom(modelObject, typeof(Reinforcement), typeof(Part)))
                if (!string.IsNullOrWhiteSpace(part.Data as string))
                {
                    modelObject.Select();
                    modelProperty.SetValue(modelObject, part.Data as string);
                    // Modify commits the changed name to the model.
                    modelObject.Modify();
                }
        }
    }
}
