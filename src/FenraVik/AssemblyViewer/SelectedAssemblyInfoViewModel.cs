using Fusion;

namespace FenraVik.AssemblyViewer
{
    /// <summary>
    /// Модель представления отображения информации о
    /// выделенной в Tekla ModelObject
    /// </summary>
    public class SelectedAssemblyInfoViewModel : ViewModel
    {
    }
}
