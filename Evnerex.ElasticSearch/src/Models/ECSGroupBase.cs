/*
 * Base for every ECS field group: a named set of string settings plus named child groups,
 * serialized by hand into JSON. Subclasses expose typed properties that read and write settings by
 * their ECS key, and they register child groups in their constructors through AddGroup. ToString
 * writes the settings first, then each non-empty child, recursing so that a whole message becomes
 * one nested object. Children marked as List are written as arrays.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Evnerex.ElasticSearch.Models
{
    public enum ECSGroupType
    {
        Group,
        List
    }

    public class ECSGroupBase
    {
        /// <summary>
        /// Stays at its default, Group, unless a subclass such as ECSGroupList changes it; the
        /// parent's ToString reads it to choose object or array output.
        /// </summary>
        protected ECSGroupType _GroupType;

        private Dictionary<string, string> _settings;
        private string _groupName;
        private Dictionary<string, ECSGroupBase> _nestedGroups;

        public ECSGroupBase(string GroupName)
        {
            // Keys compare case-insensitively, so "Level" and "level" refer to the same setting.
            _settings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            _nestedGroups = new Dictionary<string, ECSGroupBase>(StringComparer.InvariantCultureIgnoreCase);
            _groupName = GroupName;
        }

        public string ECSGroupName => _groupName;

        public virtual bool IsEmpty
        {
            get
            {
                // A group with no settings of its own still counts as non-empty when any child has
                // content, so a parent holding only a filled child is still written.
                if(_nestedGroups.Count > 0)
                {
                    foreach(var g in _nestedGroups.Values)
                    {
                        if (!g.IsEmpty)
                            return false;
                    }
                }
                return _settings.Keys.Count == 0;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // An empty name, as ECSMessage uses, drops the "name" : prefix and yields a bare
            // top-level object.
            if(!string.IsNullOrWhiteSpace(_groupName))
            {
                sb.Append("\"");
                sb.Append(_groupName);
                sb.Append("\" : ");
            }
            sb.Append("{");

            bool placedFirstContent = false;
            foreach(string n in _settings.Keys)
            {
                if (placedFirstContent)
                    sb.Append(", ");
                else
                    placedFirstContent = true;
                // A group "log" with level "INFO" renders as "log" : {"level" : "INFO" }.
                sb.Append("\"" + JsonEscape(n) + "\" : \"" + JsonEscape(_settings[n]) + "\"");
            }

            foreach (var g in _nestedGroups.Values)
            {
                if(!g.IsEmpty)
                {
                    if(g._GroupType == ECSGroupType.Group)
                    {
                        if (placedFirstContent)
                            sb.Append(", ");
                        else
                            placedFirstContent = true;
                        sb.Append(g.ToString());
                    }
                    else if(g._GroupType == ECSGroupType.List)
                    {
                        if (placedFirstContent)
                            sb.Append(", ");
                        else
                            placedFirstContent = true;
                        sb.Append("\"" + g._groupName + "\" : [ " + g.ToString() + " ]");
                    }
                }
            }

            sb.Append(" }");
            return sb.ToString();
        }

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

        protected void UpdateSetting(string Name, string Value)
        {
            // A null or whitespace value deletes the key. Blank fields therefore never appear in
            // the output, and assigning a blank value clears a field.
            if (string.IsNullOrWhiteSpace(Value))
            {
                _settings.Remove(Name);
                return;
            }

            _settings[Name] = Value;
        }

        protected string GetSetting(string Name)
        {
            string val = string.Empty;
            // TryGetValue sets val to null when the name is absent, so a missing setting reads as
            // null rather than the empty initial value.
            _settings.TryGetValue(Name, out val);
            return val;
        }

        protected ECSGroupBase GetGroup(string Name)
        {
            if (!_nestedGroups.ContainsKey(Name))
                return null;

            return _nestedGroups[Name];
        }

        protected void AddGroup(ECSGroupBase group)
        {
            // Groups are keyed by name, so adding a second group with the same name replaces the
            // first.
            _nestedGroups[group._groupName] = group;
        }
    }
}
