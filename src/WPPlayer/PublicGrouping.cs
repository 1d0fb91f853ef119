using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WPPlayer
{
    /// <summary>
    /// A group of the track list with its Key, for binding: the page's queries wrap each
    /// IGrouping of tracks by album in one.
    /// </summary>
    public class PublicGrouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        private readonly IGrouping<TKey, TElement> _internalGrouping;

        public PublicGrouping(IGrouping<TKey, TElement> internalGrouping)
        {
            _internalGrouping = internalGrouping;
        }

        public TKey Key
        {
            get { return _internalGrouping.Key; }
        }

        public IEnumerator<TElement> GetEnumerator()
        {
            return _internalGrouping.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
