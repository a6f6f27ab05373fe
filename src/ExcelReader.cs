/*
 * Describes row layouts for the FileHelpers library, where each class is one record type and its
 * public fields are read as columns in declaration order. The DelimitedRecord attribute chooses
 * the separator: tabs for most layouts, commas for the single-value and english-only ones. Every
 * layout starts with an unquoted key column, and the fields after it are marked FieldQuoted so
 * their values are handled as quoted text that may contain the separator.
 */
using FileHelpers;
using Infrastructure;
using UnityEngine;
using RalsaNo;
using Object = UnityEngine.Object;

namespace RalsaNo
{
    [DelimitedRecord("\t", null)]
    public class LcMappingClass
    {
        public string key;
        
        [FieldQuoted]
        public string english;
        
        [FieldQuoted]
        public string schinese;
        
        [FieldQuoted]
        public string tchinese;

        [FieldQuoted]
        public string japanese;
        
        [FieldQuoted]
        public string german;

        [FieldQuoted]
        public string french;
        
        [FieldQuoted]
        public string russian;
    }

    /// <summary>
    /// Same column order as LcMappingClass, except that changeStatus follows key and prevEnglish
    /// follows english, so files for the two layouts are not interchangeable.
    /// </summary>
    [DelimitedRecord("\t", null)]
    public class LcPreviousMappingClass
    {
        public string key;

        [FieldQuoted]
        public string changeStatus;
        
        [FieldQuoted]
        public string english;
        
        [FieldQuoted]
        public string prevEnglish;
        
        [FieldQuoted]
        public string schinese;
        
        [FieldQuoted]
        public string tchinese;

        [FieldQuoted]
        public string japanese;
        
        [FieldQuoted]
        public string german;

        [FieldQuoted]
        public string french;
        
        [FieldQuoted]
        public string russian;
    }

    /// <summary>
    /// Comma-separated, so an unquoted key must not contain a comma, while lc may because it is
    /// quoted.
    /// </summary>
    [DelimitedRecord(",", null)]
    public class LcMappingSingle
    {
        public string key;
        
        [FieldQuoted]
        public string lc;
    }

    [DelimitedRecord("\t", null)]
    public class LcMappingEnglishAndSingle
    {
        public string key;
        
        [FieldQuoted]
        public string english;
        
        [FieldQuoted]
        public string lc;
    }

    [DelimitedRecord(",", null)]
    public class LcEnglishOnlyMappingClass
    {
        public string key;

        /// <summary>
        /// AllowForBoth lets a quoted english value span line breaks both when reading and when
        /// writing.
        /// </summary>
        [FieldQuoted(MultilineMode.AllowForBoth)]
        public string english;
    }
}
