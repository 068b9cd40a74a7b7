using System;
using System.Collections;

namespace EvteTo.CustomControls
{
    // Traversing a group of view (filter / sort). Example usage:
    //    foreach (object state in new ViewTraverser(strategy))
    //    {
    //        // do something with "state"
    //    }
    // Good place to start the ViewTraverseStrategy implementation to understand the way it goes.
    public class ViewTraverser : IEnumerator, IDisposable
    {
        /// <summary>
        /// The only state MoveNext checks for end of enumeration; once null, every later MoveNext
        /// returns false and ToString reports the disposed form.
        /// </summary>
        private IViewTraverseStrategy mStrategy;   // set to null on Dispose - this causes the enumeration to end.
        private IEnumerator mCurrentSubIterator;

        private int mStartPos, mCurrentPos, mCurrentCycle;
        private readonly int mMaxCycles;

        public ViewTraverser(IViewTraverseStrategy strategy) : this(strategy, 1) { }

        // maxCycles - number of all filters traversal (a negative number means all filters repeatedly until stopped)
        public ViewTraverser(IViewTraverseStrategy strategy, int maxCycles)
        {
            mStrategy = strategy;
            mMaxCycles = maxCycles;
            InitFromStrategy();
        }

        private bool InitFromStrategy()
        {
            // A view index of -1 means no active view; both positions then stay -1 so MoveNext
            // retries the setup on its first call.
            int idx = mStrategy.ActiveViewIndex;
            if (idx != -1)
            {
                mCurrentPos = mStartPos = idx;
                mCurrentSubIterator = mStrategy.GetActiveViewTraverser();
                return true;
            }
            else
            {
                mCurrentPos = mStartPos = -1;
                return false;
            }
        }

        public bool IsInfiniteCycles
        {
            get { return mMaxCycles < 0; }
        }

        #region IEnumerator Members

        public object Current
        {
            // Current is a string of the strategy plus the sub-iterator's current entry, e.g.
            // "S:item", not the entry object itself.
            get { return ToString(); }
        }

        // UseCase1 is the one of MoveNext()/false and Current - used in while loop loike:
        // while(view.MoveNext()) { // do some with Current }
        public bool MoveNext()
        {
            #region Preliminary checks.
            // if disposed - no more ranks.
            if (mStrategy == null)
            {
                return false;
            }
            // no views - no more ranks.
            if (mStrategy.ViewCount == 0)
            {
                // With zero views the modulo step below would divide by zero, so the enumeration
                // ends before reaching it.
                Dispose();
                return false;
            }
            // if it's the first time that MoveNext is called - move on to the first located rank.
            if (mCurrentPos == -1 && !InitFromStrategy())
            {
                // the current view is problematic and has no ranks to traverse.
                // see strategy description as for why this can hapeen (try & error mode),
                // and try to find another view that has ranks to traverse.
                if (TrySetSuitableInitialView())
                {
                    // Advances the sub-iterator just set up, so Current holds its first entry.
                    return MoveNext();
                }
                else // no view has ranks to traverse - nothing to do here anymore.
                {
                    Dispose();
                    return false;
                }
            }
            #endregion

            // Views stepped to without an entry; a whole round of them ends the walk, also when
            // cycles repeat without end.
            int steps = 0;
            while (true)
            {
                #region Check current rank sub-iterator
                // if active view still loops through the filter's ranks
                if (mCurrentSubIterator != null)
                {
                    // if iterator has more
                    if (mCurrentSubIterator.MoveNext())
                    {
                        return true; // UseCase1:Break
                    }
                    // Current not more -> dispose it.
                    DisposeIfIDisposable(mCurrentSubIterator);
                    mCurrentSubIterator = null;
                }
                #endregion

                #region Stepping if a filter is done or is not applicatable.
                // No cycles no filters - stop here
                if (mMaxCycles == 0)
                {
                    // A zero cycle count allows no stepping to other views, so enumeration ends after
                    // the first view's entries.
                    Dispose();
                    return false;
                }
                if (steps++ == mStrategy.ViewCount)
                {
                    Dispose();
                    return false;
                }
                int lastPos = mCurrentPos;
                // False on the first pass so that returning to lastPos only counts as a full loop
                // after at least one step.
                bool jumpSwitch = false;    // start with a check if current filter is applicable.
                do // finding next applicable filter
                {
                    mCurrentPos++;                     // stepping.
                    // Round robin, e.g. with 3 views position 2 steps to 0.
                    mCurrentPos %= mStrategy.ViewCount; // round robin

                    #region Stopping rules
                    // looked through all and returned to the same one again.
                    if (jumpSwitch && lastPos == mCurrentPos)
                    {
                        Dispose();
                        return false;
                    }

                    // Each return to the start view counts one cycle; with maxCycles 2 the second
                    // return ends the enumeration.
                    if (!IsInfiniteCycles && mCurrentPos == mStartPos)
                    {
                        mCurrentCycle++;
                        // maximum cycles reached
                        if (mCurrentCycle >= mMaxCycles)
                        {
                            Dispose();
                            return false;
                        }
                    }
                    #endregion
                
                    // The strategy may refuse or redirect the index; the loop repeats until the active
                    // index matches the stepped position.
                    mStrategy.ActiveViewIndex = mCurrentPos;
                    jumpSwitch = true;
                }
                while (mCurrentPos != mStrategy.ActiveViewIndex);
                // [Strategy Responsible] remember about while condition (utilized with breakpoint in case view index not set to the same i_pos)
                mCurrentSubIterator = mStrategy.GetActiveViewTraverser();
                #endregion
            }
        }

        // finding the first initial view that has ranks to return
        // return false if no views has ranks to traverse (empty ViewTraverser)
        private bool TrySetSuitableInitialView()
        {
            // Views are probed from index 0 onward; the first one the strategy accepts becomes the
            // start position for cycle counting.
            for (int i = mStrategy.ViewCount, j = 0; j < i; j++)
            {
                mStrategy.ActiveViewIndex = j;
                if (InitFromStrategy())
                    return true;
            }
            return false; // None of the views has Ranks
        }

        public void Reset()
        {
            // Restarting is not possible because Dispose releases the strategy.
            throw new NotSupportedException();
        }

        #endregion

        #region IDisposable Members

        // disposing any inner iterations and releasing resources.
        public void Dispose()
        {

            DisposeIfIDisposable(mCurrentSubIterator);
            mCurrentSubIterator = null;

            // The traverser owns the strategy and disposes it when enumeration ends.
            DisposeIfIDisposable(mStrategy);
            mStrategy = null;
        }

        private static void DisposeIfIDisposable(object disposable)
        {
            IDisposable disposableX = disposable as IDisposable;
            if (disposableX != null)
            {
                disposableX.Dispose();
            }
        }

        #endregion

        public override string ToString()
        {
            if (mStrategy != null)
            {
                string res = mStrategy.ToString();
                if (mCurrentSubIterator != null)
                {
                    res += ":";
                    object cu = mCurrentSubIterator.Current;
                    if (cu != null)
                    {
                        res += cu.ToString();
                    }
                }
                return res;
            }
            return "<Disposed(" + GetType().Name + ")>";
        }
    }
}
