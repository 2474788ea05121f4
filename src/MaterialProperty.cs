/*
 * Lets the viewer group, search, filter and edit parts and reinforcement by material name.
 * GetParts reads each object's material through GetPropertyValue, keeps Parts and Reinforcement,
 * and groups objects whose material strings are equal, sorted by that string. GetPropertyFilter
 * turns the selected groups into material-equality terms joined with OR, and adds a
 * reinforcing-bar term when a group holds reinforcement. UpdateOnChange writes a group's material
 * back. The material is read and written by reflection through a public Material property holding
 * a Material object, using its MaterialString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using cs_net_lib;
using FenraVik.GenericViewer;
using Tekla.Structures.Filtering;
using Tekla.Structures.Model;

class MaterialProperty : GenericProperty
{
    public override string PropertyId => Constants.Object_Material;

    public override string PropertyName => cs_net_lib.Loc.Localization.GetText("fenravik_PropertyMaterial_Part");

    /// <summary>
    /// This is an ordinal, case-sensitive substring match, so a group valued "S355J2" matches the
    /// search "S355".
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
            string partMaterialString = GetPropertyValue(part) as string;
            if (string.IsNullOrWhiteSpace(partMaterialString)) continue;
            // Both Parts and Reinforcement qualify, and objects of any other type are skipped even
            // when they expose a Material property.
            if (!IsAssignableFrom(part, typeof(Reinforcement), typeof(Part))) continue;
            if (partDataList.Any(e => e.Data as string == partMaterialString))
            {
                // Objects with an equal material string join the existing group, so the group
                // count equals the number of distinct materials.
                partDataList.First(e => e.Data as string == partMaterialString).TeklaObjects.Add(part);
                continue;
            }
            partDataList.Add(new PartData(this, part));
        }
        return partDataList.OrderBy(e => e.Data).ToList();
    }

    public override BinaryFilterExpressionCollection GetPropertyFilter(List<PartData> parts)
    {
        BinaryFilterExpressionCollection binaryFilters = new BinaryFilterExpressionCollection();
        List<PartData> selectedParts = parts.Where(e => e.IsSelected).ToList();
        try
        {
            foreach (PartData part in selectedParts)
            {
                binaryFilters.Add(new BinaryFilterExpressionItem(
                    new BinaryFilterExpression(
                        new Tekla.Structures.Filtering.Categories.PartFilterExpressions.Material(),
                        StringOperatorType.IS_EQUAL,
                        new StringConstantFilterExpression(part.DataString)
                        ),
                    BinaryFilterOperatorType.BOOLEAN_OR));

                // A group containing any Reinforcement also gets a term in the reinforcing-bar
                // category. Selected groups "S355" (parts only) and "B500B" (with rebar) therefore
                // yield three terms joined with OR.
                if (part.TeklaObjects.Any(e => e is Reinforcement))
                {
                    binaryFilters.Add(new BinaryFilterExpressionItem(
                        new BinaryFilterExpression(
                            new Tekla.Structures.Filtering.Categories.ReinforcingBarFilterExpressions.Material(),
                            StringOperatorType.IS_EQUAL,
                            new StringConstantFilterExpression(part.DataString)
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
        PropertyInfo partMaterialProperty = modelObject.GetType().GetProperty("Material", BindingFlags.Instance | BindingFlags.Public);
        string partMaterialValue = null;
        if (partMaterialProperty != null)
        {
            // Select loads current attributes before the read. The pattern match leaves the value
            // null unless the property holds a Material instance, and a blank MaterialString also
            // gives null.
            modelObject.Select();
            switch (partMaterialProperty.GetValue(modelObject))
            {
                case Material material:
                    partMaterialValue = material.MaterialString;
                    break;
            }
        }
        if (!string.IsNullOrWhiteSpace(partMaterialValue))
        {
            return partMaterialValue;
        }
        return null;
    }

    public override void UpdateOnChange(ModelObject modelObject, PartData part)
    {
        PropertyInfo partMaterialProperty = modelObject.GetType().GetProperty("Material", BindingFlags.Instance | BindingFlags.Public);
        if (partMaterialProperty != null && !string.IsNullOrWhiteSpace(part.Data as string))
        {
            // Types are checked after the blank test, so a blank group value returns before any
            // type check.
            if (!IsAssignableFrom(modelObject, typeof(Reinforcement), typeof(Part))) return;
            modelObject.Select();

            // The property holds a Material object, so the group string is wrapped in a new
            // Material before setting, and Modify then saves it to the model.
            partMaterialProperty.SetValue(modelObject, new Material() { MaterialString = part.Data as string });
            modelObject.Modify();
        }
    }
}
