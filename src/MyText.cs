/*
 * Subclass of Text that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Infrastructure;

namespace RalsaNo
{
    public class MyText : Text
    {
    }
}
