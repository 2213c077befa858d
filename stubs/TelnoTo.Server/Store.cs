// Part of the stand-in for the TelnoTo server: the in-memory store, loaded at start from the data
// file. Patterns, fields and rules are kept flat and joined by their ids; writes change the store.
using TelnoTo.Shared;
using Regex = TelnoTo.Shared.Regex;

namespace TelnoTo.Server
{
    public class Store
    {
        public List<Profile> Profiles { get; set; } = new();
        public List<MetadataField> MetadataFields { get; set; } = new();
        public List<Regex> Regexes { get; set; } = new();
        public List<RegexField> RegexFields { get; set; } = new();
        public List<RegexReplacementRule> RegexReplacementRules { get; set; } = new();

        /// <summary>
        /// Stores a pattern without its fields, then adds its new fields and rules (Id 0) and updates
        /// the known ones; a null field list leaves the stored fields as they are.
        /// </summary>
        public void SaveRegex(Regex regex)
        {
            var fields = regex.RegexFields;
            regex.RegexFields = null;
            Save(Regexes, regex);

            foreach (var field in fields ?? Enumerable.Empty<RegexField>())
            {
                var rules = field.RegexReplacementRules;
                field.RegexId = regex.Id;
                field.RegexReplacementRules = null;
                Save(RegexFields, field);

                foreach (var rule in rules ?? Enumerable.Empty<RegexReplacementRule>())
                {
                    rule.RegexFieldId = field.Id;
                    Save(RegexReplacementRules, rule);
                }
            }
        }

        /// <summary>
        /// Replaces the stored item with the same id, or adds the item under a new id when its id is
        /// 0 or unknown, and returns its id.
        /// </summary>
        public static int Save<T>(List<T> items, T item)
        {
            var idProperty = typeof(T).GetProperty("Id");
            int IdOf(T existing) => (int)idProperty.GetValue(existing);

            var id = IdOf(item);
            var index = id == 0 ? -1 : items.FindIndex(existing => IdOf(existing) == id);
            if (index >= 0)
            {
                items[index] = item;
                return id;
            }

            var newId = items.Select(IdOf).DefaultIfEmpty().Max() + 1;
            idProperty.SetValue(item, newId);
            items.Add(item);
            return newId;
        }
    }
}
