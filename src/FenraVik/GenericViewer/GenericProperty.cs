using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Model;

namespace FenraVik.GenericViewer
{
    /// <summary>
    /// Base for a property the generic viewer reads from parts; the defaults return empty or null
    /// results.
    /// </summary>
    public abstract class GenericProperty
    {
        /// <summary>
        /// Used for sorting is parts.
        /// </summary>
        public virtual string PropertyId { get { return _propertyId; } }

        /// <summary>
        /// Both backing fields are readonly and never assigned here, so these return null unless
        /// overridden.
        /// </summary>
        public virtual string PropertyName { get { return _propertyName; } }

        private readonly string _propertyName;
        private readonly string _propertyId;

        /// <summary>
        /// User property that we want to retrieve from assemblies and parts.
        /// </summary>
        public virtual string UserAttributeName { get; set; }

        /// <summary>
        /// Tells if an object is of a given type.
        /// </summary>
        /// <param name="teklaObject"></param>
        /// <param name="types"></param>
        /// <returns></returns>
        public static bool IsAssignableFrom(ModelObject teklaObject, params Type[] types)
        {
            // Check if it is of any of specified Type.
            return types.Any(e => e.IsAssignableFrom(teklaObject.GetType()));
        }

        public virtual bool ContainsValue(PartData part, string value) => false;

        public virtual List<PartData> GetParts(ModelObjectEnumerator selector) => new List<PartData>();

        public virtual Tekla.Structures.Filtering.BinaryFilterExpressionCollection GetPropertyFilter(List<PartData> parts) 
            => new Tekla.Structures.Filtering.BinaryFilterExpressionCollection();

        public virtual object GetPropertyValue(ModelObject modelObject) => null;

        /// <summary>
        /// Stores the user attribute name that subclasses read from objects.
        /// </summary>
        public virtual void Initialize(string userDefinedAttribute) { UserAttributeName = userDefinedAttribute; }
        public virtual void UpdateOnChange(ModelObject modelObject, PartData part) { }
    }
}
