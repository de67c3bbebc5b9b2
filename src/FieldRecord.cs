/*
 * Holds one field's metadata and its filter settings as plain data. The five attributed properties
 * map to camelCase JSON keys when Newtonsoft.Json reads or writes the object. The alias and the
 * prefixed filter groups are stored alongside them, and no logic here checks or derives any value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TabWeaver
{
    public class FieldRecord
    {
        [JsonProperty("fieldName")] public string FieldName { get; set; }
        [JsonProperty("fieldCaption")] public string FieldCaption { get; set; }
        [JsonProperty("dataType")] public string DataType { get; set; }
        [JsonProperty("defaultAggregation")] public string DefaultAggregation { get; set; }
        [JsonProperty("logicalTableId")] public string LogicalTableId { get; set; }

        /// <summary>
        /// Alias and the filter properties below carry no JsonProperty attribute, so
        /// Newtonsoft.Json uses their C# names as keys.
        /// </summary>
        public string Alias { get; set; }


        public List<string> FilterListSelected { get; set; }
        /// <summary>
        /// Nullable, so an unset flag stays distinct from an explicit false.
        /// </summary>
        public bool? FilterListExclude { get; set; }

        public string FilterMatchStartsWith { get; set; }
        public string FilterMatchEndsWith { get; set; }
        public string FilterMatchContains { get; set; }
        public bool? FilterMatchExclude { get; set; }

        public string FilterQNAggregation { get; set; }
        /// <summary>
        /// Bounds are kept as strings and are not parsed here.
        /// </summary>
        public string FilterQMin { get; set; }
        public string FilterQMax { get; set; }
        public bool? FilterQIncludeNulls { get; set; }
        public string FilterQType { get; set; }

        public string FilterRelPeriodType { get; set; }
        public string FilterRelDateRangeType { get; set; }
        /// <summary>
        /// Nullable, so an absent range is distinct from zero.
        /// </summary>
        public int? FilterRelRange { get; set; }
        public string FilterRelAnchorDate { get; set; }
        public bool? FilterRelIncludeNulls { get; set; }


        public string FilterTBFieldToMeasure { get; set; }
        public string FilterTBAggregation { get; set; }
        public int? FilterTBHowMany { get; set; }
        public string FilterTBDirection { get; set; }

    }

}
