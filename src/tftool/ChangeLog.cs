/*
 * Presents a non-generic sequence as IEnumerable<Changeset> so callers can foreach typed
 * changesets without casting. GetEnumerator asks the source for a fresh enumerator on each call
 * and wraps it in ChangesetEnumerator, which forwards MoveNext and Reset and casts every Current
 * to Changeset.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace tftool
{
    internal struct ChangeLog : IEnumerable<Changeset>
    {
        private readonly IEnumerable enumerable;

        public ChangeLog(IEnumerable enumerable)
        {
            this.enumerable = enumerable;
        }

        #region IEnumerable<Changeset> Members

        public IEnumerator<Changeset> GetEnumerator()
        {
            IEnumerator enumerator = enumerable.GetEnumerator();
            return new ChangesetEnumerator(enumerator);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        private struct ChangesetEnumerator : IEnumerator<Changeset>
        {
            private readonly IEnumerator enumerator;

            public ChangesetEnumerator(IEnumerator enumerator)
            {
                this.enumerator = enumerator;
            }

            #region IEnumerator<Changeset> Members

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            /// <summary>
            /// A source element that is not a Changeset throws InvalidCastException here, when it
            /// is read, not when MoveNext reaches it.
            /// </summary>
            public Changeset Current { get { return (Changeset)enumerator.Current; } }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get	{ return Current; }
            }

            #endregion

            #region IDisposable Members

            /// <summary>
            /// Has nothing to do: the non-generic IEnumerator interface it holds offers no Dispose
            /// to forward to.
            /// </summary>
            public void Dispose()
            {}

            #endregion

            #region IEnumerator Members

            public void Reset()
            {
                // Whether this works depends on the source; LINQ iterators, such as the one
                // GetChangeLog supplies, throw NotSupportedException.
                enumerator.Reset();
            }

            #endregion
        }
    }
}
