/*
 * Describes an entity filter from "entityfilters", with include and exclude tags read from
 * "includetags" and "excludetags" into string sets, so duplicate tags collapse into one entry.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class EntityFilterType : TypeBase
    {
        public HashSet<string> IncludeTagsList { get; protected set; }
        public HashSet<string> ExcludeTagsList { get; protected set; }
        protected override string TypeConfigKey => "entityfilters";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            IncludeTagsList = configEntity.ParseSet("includetags");
            ExcludeTagsList = configEntity.ParseSet("excludetags");
        }
    }
}
