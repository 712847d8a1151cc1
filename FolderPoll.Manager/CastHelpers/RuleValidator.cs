using System;
using System.Collections.Generic;
using System.Linq;

namespace CastHelpers
{
    /// <summary>
    /// The status of a poll shown in the polls grid.
    /// </summary>
    internal enum OptionKind
    {
        /// <summary>Not set yet.</summary>
        None,

        /// <summary>Polling.</summary>
        First,

        /// <summary>Not polling.</summary>
        Second,

        /// <summary>Changed, not applied yet.</summary>
        Third,

        /// <summary>Disabled.</summary>
        Fourth
    }

    /// <summary>
    /// Validates one property with rules: its error is the message of the first rule that fails.
    /// </summary>
    internal class RuleValidator
    {
        /// <summary>
        /// Each pair holds a check that returns true when the property is valid, and the message
        /// shown when it returns false.
        /// </summary>
        private readonly IList<KeyValuePair<Func<bool>, string>> rules;

        public RuleValidator(IList<KeyValuePair<Func<bool>, string>> rules)
        {
            this.rules = rules ?? throw new ArgumentNullException(nameof(rules));
        }

        public string Error { get; private set; }

        public bool HasError => this.Error != null;

        /// <summary>Gets whether the property was changed since it was loaded.</summary>
        public bool IsDirty { get; private set; }

        public void SetDirty(bool isDirty) => this.IsDirty = isDirty;

        public void Validate()
        {
            // Rules run in list order and stop at the first failure, so later checks run only
            // after earlier ones passed. No failure, or no rules, leaves Error null.
            this.Error = this.rules.Where(rule => !rule.Key()).Select(rule => rule.Value).FirstOrDefault();
        }
    }
}
