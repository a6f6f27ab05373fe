/*
 * Serializable holder for two sets of integer ids, builtObjects and seenObjects, which the
 * constructor creates empty rather than null.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo.State
{
    [Serializable]
    public class BuildManagerState
    {
        public HashSet<int> builtObjects;
        public HashSet<int> seenObjects;

        public BuildManagerState()
        {
            this.builtObjects = new HashSet<int>();
            this.seenObjects = new HashSet<int>();
        }
    }
}
