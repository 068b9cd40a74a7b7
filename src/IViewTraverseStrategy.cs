namespace EvteTo.CustomControls
{
    using System.Collections;

    /// <summary>
    /// Lets a caller walk views without knowing how they are stored: ViewCount gives the count,
    /// ActiveViewIndex picks one, and the traverser enumerates the active view.
    /// </summary>
    public interface IViewTraverseStrategy
    {
        int ViewCount { get; }

        int ActiveViewIndex { get; set; }

        /// <summary>
        /// Returns the non-generic IEnumerator, so callers cast each element themselves.
        /// </summary>
        IEnumerator GetActiveViewTraverser();
    }
}
