using System;
using SuperDesktop.Mvvm;
using Xunit;

namespace SuperDesktop.Tests
{
    public class ViewModelBaseTests
    {
        private sealed class Sample : ViewModelBase
        {
            private string name;
            public string Name { get => name; set => Set(() => Name, ref name, value); }
            public void SetFromConstant() => Set(() => "x", ref name, "x");
        }

        [Fact]
        public void ExpressionSetStoresValueAndRaisesTheReadPropertyName()
        {
            var vm = new Sample();
            string raised = null;
            vm.PropertyChanged += (_, e) => raised = e.PropertyName;

            vm.Name = "a";

            Assert.Equal("a", vm.Name);
            Assert.Equal("Name", raised);
            Assert.Throws<ArgumentException>(() => vm.SetFromConstant());
        }
    }
}
