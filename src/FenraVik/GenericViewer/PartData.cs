/*
 * Holds one panel row: the model objects it stands for, the value the chosen property reads from
 * them, the property's name, and a checked flag that notifies the view when toggled.
 */
using System.Collections.Generic;
using Fusion;
using Tekla.Structures.Model;

namespace FenraVik.GenericViewer
{
    public class PartData : ViewModel
    {
        private bool _isSelected;
        private List<ModelObject> _teklaObjects;
        private object _data;
        private string _propertyName;

        /// <summary>
        /// Each row starts with exactly one object, and its value is read once here, so it does not
        /// follow later model edits until the rows are rebuilt.
        /// </summary>
        public PartData(GenericProperty property, ModelObject modelObject)
        {
            TeklaObjects = new List<ModelObject> { modelObject };
            Data = property.GetPropertyValue(modelObject);
            PropertyName = property.PropertyName;
        }

        public List<ModelObject> TeklaObjects
        {
            get => _teklaObjects;
            private set => _teklaObjects = value;
        }

        public object Data
        {
            get => _data;
            private set => _data = value;
        }

        /// <summary>
        /// The value as text, for string filters and parsing.
        /// </summary>
        public string DataString => Data?.ToString();

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public string PropertyName
        {
            get => _propertyName;
            private set => _propertyName = value;
        }
    }
}
