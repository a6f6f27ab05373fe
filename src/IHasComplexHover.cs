/*
 * Supplies a function that builds the display widget data used for a complex hover.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public interface IHasComplexHover
    {
        Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter { get; }
    }
}
