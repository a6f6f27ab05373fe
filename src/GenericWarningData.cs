/*
 * A warning whose active state comes entirely from a caller-supplied predicate that receives the
 * warning itself, while text, hover and icon stay as given.
 */
using System;
using UnityEngine;

namespace RalsaNo
{
    public class GenericWarningData : WarningDataBase
    {
        public GenericWarningData(string key, Sprite icon, string text, string hover, Func<GenericWarningData, bool> doCheckWarning, string sound = "warning-normal")
            : base(key, icon, text, hover, sound)
        {
            this.doCheckWarning = doCheckWarning;
        }

        public override bool IsWarningActive() => doCheckWarning(this);


        protected Func<GenericWarningData, bool> doCheckWarning;
    }
}
