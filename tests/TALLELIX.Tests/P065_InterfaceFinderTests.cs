/*
 * Checks that InterfaceFinder.FindAllInterfaces returns every ICommandInvoker<IGameCommand>
 * component, whether its object is active, never activated or its component disabled.
 */
using TALLELIX.DesignPattern.Command;
using TALLELIX.UtilitySystems.InterfaceFounder;
using Xunit;

namespace TALLELIX.Tests
{
    public class P065_InterfaceFinderTests : EngineTest
    {
        [Fact]
        public void FindsEveryImplementer_InactiveAndDisabledToo()
        {
            // Only the active and disabled objects get SetActive(true); the one in the middle is
            // left as Host.Add made it.
            var active = Host.Add<Mn_GameCommandInvoker>();
            active.gameObject.SetActive(true);
            var inactive = Host.Add<Mn_GameCommandInvoker>();
            var disabled = Host.Add<Mn_GameCommandInvoker>();
            disabled.gameObject.SetActive(true);
            disabled.enabled = false;
            // This object is active, but the expected count of 3 leaves no room for it among the
            // results.
            Host.Add<Mn_GameCommandInvokerWrap>().gameObject.SetActive(true);

            var found = InterfaceFinder.FindAllInterfaces<ICommandInvoker<IGameCommand>>();
            Assert.Equal(3, found.Count);
            Assert.Contains(active, found);
            Assert.Contains(inactive, found);
            Assert.Contains(disabled, found);
        }
    }
}
