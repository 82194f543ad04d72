/*
 * Walks a filter criteria tree and clears Valid when any property operand names a field outside
 * the given visible fields. For a dotted path only the part before the first dot is checked, so
 * Customer.Name counts as Customer.
 */
using System;
using DevExpress.Data.Filtering;
using Allalio.Components.Data.Filters;
using System.Linq;

namespace Allalio.Bf.Client.App.Mvc.Controllers.GridView
{
    public class BfcCriteriaVisibleFieldsChecker: AllalioBaseCriteriaVisitor
    {
        public BfcCriteriaVisibleFieldsChecker(String[] visibleFields)
        {
            if (visibleFields == null || visibleFields.Length == 0)
                throw new ArgumentException("visibleFields is null or empty.", "visibleFields");

            VisibleFields = visibleFields;
            Valid = true;
        }
        public String[] VisibleFields { get; set; }
        public Boolean Valid { get; private set; }

        public override object Visit(OperandProperty theOperand)
        {
            String propName = theOperand.PropertyName.Split('.')[0];
            if (!VisibleFields.Contains(propName))
            {
                // Valid is never set back to true, so one unknown field marks the whole criteria
                // invalid.
                Valid = false;
            }

            return base.Visit(theOperand);
        }
    }
}
