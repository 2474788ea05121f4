// Stand-in for the Tekla Structures Open API, namespace Tekla.Structures.Model.UI: the model's selection
// and its views, held by the in-memory model of TeklaStructuresModel.cs. Host side: View.Insert,
// ViewHandler.SelectViews and View.FilterText, which reads back what a view was told to show.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Tekla.Structures.Model.UI
{
    public class ModelObjectSelector
    {
        /// <summary>Selects the given objects that are in the model and raises SelectionChange.</summary>
        public bool Select(ArrayList objects)
        {
            var model = ModelHandler.Current;
            model.Selection = objects.OfType<ModelObject>().Where(model.Objects.Contains).ToList();
            ModelHandler.Raise(listener => listener.OnSelectionChange());
            return true;
        }

        public ModelObjectEnumerator GetSelectedObjects() => new ModelObjectEnumerator(ModelHandler.Current.Selection);
    }

    public class View
    {
        public string Name { get; set; }
        public string ViewFilter { get; set; }

        /// <summary>Host side: the text of the filter file that the last Modify found, or null.</summary>
        public string FilterText { get; private set; }

        /// <summary>Host side: adds the view to the open model.</summary>
        public bool Insert()
        {
            ModelHandler.Current.Views.Add(this);
            return true;
        }

        public bool Select() => ModelHandler.Current.Views.Contains(this);

        /// <summary>Applies ViewFilter: the view keeps the text of the file of that name in the model folder.</summary>
        public bool Modify()
        {
            if (!Select())
                return false;
            var file = Directory.EnumerateFiles(ModelHandler.Current.Path, "*", SearchOption.AllDirectories)
                .FirstOrDefault(f => Path.GetFileName(f) == ViewFilter);
            FilterText = file == null ? null : File.ReadAllText(file);
            return true;
        }
    }

    public static class ViewHandler
    {
        public static ModelViewEnumerator GetAllViews() => new ModelViewEnumerator(ModelHandler.Current.Views);

        public static ModelViewEnumerator GetSelectedViews() => new ModelViewEnumerator(ModelHandler.Current.SelectedViews);

        /// <summary>Host side: the views the user has selected.</summary>
        public static void SelectViews(params View[] views) => ModelHandler.Current.SelectedViews = views.ToList();
    }

    public class ModelViewEnumerator
    {
        private readonly List<View> _views;
        private int _index = -1;

        internal ModelViewEnumerator(IEnumerable<View> views)
        {
            _views = views.ToList();
        }

        public int Count => _views.Count;

        public View Current => _views[_index];

        public bool MoveNext() => ++_index < _views.Count;
    }
}
