/*
 * Wraps a single settable CollectionViewSource so that it can be passed around as one object.
 */
using System.Windows.Data;

namespace RenbeTor.Helpers
{
    public class ViewCollectionViewSourceMessageToken
    {
        public CollectionViewSource CurrentView { get; set; }
    }
}
