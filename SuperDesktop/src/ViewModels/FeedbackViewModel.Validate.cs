using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace SuperDesktop.ViewModels
{
    public partial class FeedbackViewModel
    {
        /// <summary>
        /// Raises change notifications for every public property that has a validation attribute,
        /// as ComplaintViewModel.Validate does; bindings then query the indexer again, and that
        /// refreshes ErrorDictionary before IsValidated is checked.
        /// </summary>
        public void Validate()
        {
            _needToValidate.Clear();
            var validateProperties =
                from p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                where Attribute.IsDefined(p, typeof(ValidationAttribute), true)
                select p;
            _needToValidate.AddRange(validateProperties.Select(t => t.Name));
            _needToValidate.ForEach(name => RaisePropertyChanged(name));
        }
    }
}
