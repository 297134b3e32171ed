/*
 * Checks that the template example returns the label given to its exampleLabel Inspector field,
 * which is set before the GameObject is activated.
 */
using TALLELIX.Template;
using Xunit;

namespace TALLELIX.Tests
{
    public class P002_TemplateTests : EngineTest
    {
        [Fact]
        public void GetExampleLabel_ReturnsTheInspectorLabel()
        {
            var template = Host.Add<Mn_ModuleTemplateExample>().Set("exampleLabel", "Shop");
            template.gameObject.SetActive(true);
            Assert.Equal("Shop", template.GetExampleLabel());
        }
    }
}
