/*
 * A named list of strings that its parent writes as a JSON array. It overrides emptiness and
 * serialization: ToString returns only the escaped, comma-separated items. The parent ECSGroupBase
 * adds the name and brackets because _GroupType is set to List.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupList : ECSGroupBase
    {
        private List<string> _list;

        public ECSGroupList(string listName) : base(listName)
        {
            _GroupType = ECSGroupType.List;
            _list = new List<string>();
        }

        public void AddItem(string Item)
        {
            _list.Add(Item);
        }

        /// <summary>
        /// List.AddRange throws on a null argument, so a null list, such as IPAddresses before
        /// InitWithDefault has run, fails here.
        /// </summary>
        public void AddItems(List<string> Items)
        {
            _list.AddRange(Items);
        }

        /// <summary>
        /// Only items count toward emptiness, and ToString writes only items, so settings or child
        /// groups on a list are never output.
        /// </summary>
        public override bool IsEmpty => _list.Count == 0;

        public override string ToString()
        {
            bool placedFirstContent = false;
            var sb = new StringBuilder();
            foreach (var s in _list)
            {
                if (placedFirstContent)
                    sb.Append(",");
                else
                    placedFirstContent = true;

                // Items "a" and b"c give "a","b\"c"; a null item becomes "".
                sb.Append("\"" + JsonEscape(s) + "\"");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Uses the same escaping as the base class's private helper, which this class cannot call.
        /// </summary>
        private static string JsonEscape(string value)
        {
            if (value == null)
                return string.Empty;

            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20)
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
