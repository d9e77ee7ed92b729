/*
 * Keeps validity rules by id, the managed objects by identifier, and the parameters that any rule
 * reads. Visibility is worked out on request: GetIsVisibleForIdentifier or SetIsVisible copies
 * current parameter values into the rule's tokens and then asks the rule whether it holds. A
 * change to a watched parameter's Value only raises VisibleChanged, so listeners must ask again;
 * Dispose detaches from those parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Hides the objects whose validity rule does not hold. The rules come from the device's
    /// ValidityRules fragment and from <see cref="AddRule"/>; a rule is evaluated with the current
    /// values of the parameters its tokens name, and again whenever one of them changes.
    /// </summary>
    public class ValidityRuleManager : IValidityRuleManager1, IVisibilityModifier1, IDisposable
    {
        private IParameterSetProvider parameterSetProvider;
        private readonly Dictionary<int, IValidityRule> rules = new Dictionary<int, IValidityRule>();
        private readonly Dictionary<long, IHasValidityRuleId> objectDictionary = new Dictionary<long, IHasValidityRuleId>();
        private readonly List<IDataElementNode> watchedParameters = new List<IDataElementNode>();

        public event EventHandler<VisibilityChangedEventArgs> VisibleChanged;

        public ValidityRuleManager(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;
            // Without a device no rules are loaded here, though AddRule can still add them later.
            if (parameterSetProvider.GetDevice(false) != null)
            {
                foreach (var fragment in CustomItemFragments.Get(parameterSetProvider.GetDevice(false), "validityrules"))
                {
                    foreach (var element in fragment.Elements())
                    {
                        if (NetSerialization.Deserialize(typeof(ValidityRule), element) is ValidityRule rule)
                        {
                            AddRule(rule);
                        }
                    }
                }
            }
        }

        public void AddRule(IValidityRule rule)
        {
            // A rule whose id is already held replaces the old one.
            this.rules[rule.Id] = rule;
            foreach (long parameterId in rule.ParameterIds)
            {
                IDataElementNode parameter = this.parameterSetProvider.GetDataElement(parameterId);
                // A parameter the provider does not return is not watched. Each parameter is
                // subscribed only once, however many rules read it.
                if (parameter != null && !this.watchedParameters.Contains(parameter))
                {
                    this.watchedParameters.Add(parameter);
                    parameter.PropertyChanged += Parameter_PropertyChanged;
                }
            }
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // The event names no object, so listeners must re-check everything they show.
                VisibleChanged?.Invoke(this, new VisibilityChangedEventArgs());
            }
        }

        public void Initialise(IEnumerable<object> objectsToManage)
        {
            if (objectsToManage != null)
            {
                foreach (var item in objectsToManage)
                {
                    // Items that are not IHasIsVisibleProperty arrive as null, and the type test
                    // in AddObjectToManage drops them.
                    AddObjectToManage(item as IHasIsVisibleProperty);
                }
            }
        }

        public void AddObjectToManage(IHasIsVisibleProperty objectToManage)
        {
            // Only objects with a rule id are kept, and an object with the same identifier
            // replaces the one already stored.
            if (objectToManage is IHasValidityRuleId hasRule && hasRule.ValidityRuleId.HasValue)
            {
                this.objectDictionary[objectToManage.Identifier] = hasRule;
            }
        }

        public void RemoveObjectToManage(IHasIsVisibleProperty objectToManage)
        {
            if (objectToManage != null)
            {
                this.objectDictionary.Remove(objectToManage.Identifier);
            }
        }

        public void SetIsVisible(IHasIsVisibleProperty objectWithIsVisibleProperty)
        {
            if (objectWithIsVisibleProperty is IHasValidityRuleId hasRule && hasRule.ValidityRuleId.HasValue)
            {
                // The result goes to ValidityRuleValid; IsVisible is not set here.
                hasRule.ValidityRuleValid = Evaluate(hasRule.ValidityRuleId.Value);
            }
        }

        public bool GetIsVisibleForIdentifier(long identifier)
        {
            IHasValidityRuleId hasRule;
            if (this.objectDictionary.TryGetValue(identifier, out hasRule))
            {
                return Evaluate(hasRule.ValidityRuleId.Value);
            }
            // Objects that are not managed are visible.
            return true;
        }

        /// <summary>
        /// Whether the rule holds for the parameters' current values; an unknown rule, or one that
        /// cannot be evaluated, holds.
        /// </summary>
        private bool Evaluate(int ruleId)
        {
            IValidityRule rule;
            if (!this.rules.TryGetValue(ruleId, out rule))
            {
                return true;
            }
            try
            {
                // A parameter token holds the parameter's id in Value. The current value is
                // written onto the token itself, so the stored rule changes on each evaluation.
                foreach (IToken token in rule.Tokens.Where(t => t.Name == "Parameter"))
                {
                    IDataElementNode parameter = this.parameterSetProvider.GetDataElement(long.Parse(token.Value));
                    // An enum parameter gives the index of its value; any other gives the value's
                    // text.
                    token.ExpressionValue = parameter.IsEnum ? parameter.GetEnumIndex(parameter.Value) : parameter.Value.ToString();
                }
                return rule.Valid;
            }
            catch
            {
                return true;
            }
        }

        public void Dispose()
        {
            foreach (IDataElementNode parameter in this.watchedParameters)
            {
                parameter.PropertyChanged -= Parameter_PropertyChanged;
            }
            this.watchedParameters.Clear();
            this.parameterSetProvider = null;
        }
    }
}
