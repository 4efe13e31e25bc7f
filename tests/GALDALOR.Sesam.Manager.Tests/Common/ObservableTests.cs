using System.Collections.Generic;
using GALDALOR.Sesam.Manager.Common;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Common
{
    public class ObservableTests
    {
        private class Item : Observable
        {
            private string _name;

            public string Name
            {
                get { return _name; }
                set { SetValue(ref _name, value); }
            }
        }

        [Fact]
        public void SetValueNamesTheCallingPropertyAndRaisesOnlyOnChange()
        {
            var item = new Item();
            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            item.Name = "GeniE1";
            item.Name = "GeniE1";

            Assert.Equal(new[] { "Name" }, raised);
        }
    }
}
