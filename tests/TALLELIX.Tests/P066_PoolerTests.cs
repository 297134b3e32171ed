/*
 * Exercises Mn_Pooler by setting its fields by name through Pooler() and activating it, then
 * watching copies move between the active and parked parents. The tests expect the pool to fill to
 * its stack size, grow by that stack when empty, refuse objects it did not make until they are
 * registered, and replace only the free copies when the template changes.
 */
using System.Linq;
using TALLELIX.LibrariesExtensions.GameObjectExtension;
using TALLELIX.Template;
using TALLELIX.UtilitySystems.PoolingSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P066_PoolerTests : EngineTest
    {
        /// <summary>
        /// Each Pooler call makes new parents, so these fields always belong to the latest pooler.
        /// </summary>
        GameObject active, parked;

        Mn_Pooler Pooler(int stack, GameObject template)
        {
            active = new GameObject("Active");
            // A nonzero position lets the first test check that taken copies move to it.
            active.transform.position = new Vector3(1, 2, 3);
            parked = new GameObject("Parked");
            var pooler = Host.Add<Mn_Pooler>().Set("poolStack", stack).Set("poolableObject", template)
                .Set("activeParent", active).Set("deactiveParent", parked);
            pooler.gameObject.SetActive(true);
            return pooler;
        }

        /// <summary>
        /// The name lets the last test tell copies of each template apart with StartsWith.
        /// </summary>
        static GameObject Template(string name) => Host.Add<Mn_ModuleTemplateExample>(name).gameObject;

        [Fact]
        public void UserExample_TakesAndReturnsOldestFirst_PoolGrowsByStack()
        {
            var pooler = Pooler(2, Template("Bullet"));
            // Activation should fill the pool at once: 2 parked copies for a stack of 2.
            Assert.Equal(2, parked.transform.childCount);
            var user = Host.Add<Mn_PoolerUserExample>().Set("pooler", pooler);
            user.gameObject.SetActive(true);

            // The third take finds the pool empty, so it grows by 2: 3 active and 1 left parked.
            user.ActivateObject(); user.ActivateObject(); user.ActivateObject();
            Assert.Equal(3, active.transform.childCount);
            Assert.Equal(1, parked.transform.childCount);
            Assert.All(active.GetChildren(), o => Assert.Equal(new Vector3(1, 2, 3), o.transform.position));
            // Child 0 is the first copy taken, and the test expects it to be returned first.
            var first = active.GetChildren()[0];
            user.DeactivateObject();
            Assert.False(first.activeSelf);
            Assert.Same(parked.transform, first.transform.parent);
            Assert.Equal(2, pooler.GetActiveObjects().Count);
        }

        [Fact]
        public void ForeignObjects_RefusedUntilRegistered()
        {
            var pooler = Pooler(1, Template("Bullet"));
            var stranger = Host.Add<Mn_ModuleTemplateExample>("Stranger");
            pooler.ActivateObject(stranger.gameObject);
            // Neither activated nor tracked, since this pooler did not make the stranger.
            Assert.False(stranger.gameObject.activeSelf || pooler.HasElement(stranger.gameObject));

            pooler.RegisterExternalObject(stranger.gameObject);
            pooler.ActivateComponent(stranger);
            Assert.True(stranger.gameObject.activeSelf && pooler.HasComponent(stranger));
            Assert.Same(stranger, pooler.GetActiveComponents<Mn_ModuleTemplateExample>().Single());
        }

        [Fact]
        public void MissingTemplate_GivesNullInsteadOfGrowing()
        {
            var pooler = Pooler(1, null);
            // With no template the pool cannot grow, so both getters return null.
            Assert.Null(pooler.GetFirstAvailableObject());
            Assert.Null(pooler.GetFirstAvailableComponent<Mn_ModuleTemplateExample>());
        }

        [Fact]
        public void ChangePoolableObject_ReplacesTheFreeCopies_KeepsTheOnesInUse()
        {
            var pooler = Pooler(2, Template("Bullet"));
            var inUse = pooler.GetFirstAvailableObject();
            var rocket = Template("Rocket");
            pooler.ChangePoolableObject(rocket);
            // One engine frame runs before the checks, so the swap has time to finish.
            EngineLoop.Step();

            Assert.Equal(2, parked.transform.childCount);
            Assert.All(parked.GetChildren(), o => Assert.StartsWith("Rocket", o.name));
            Assert.StartsWith("Rocket", pooler.GetFirstAvailableObject().name);
            // The Bullet copy taken before the change can still be returned to the parked parent.
            pooler.DeactivateObject(inUse);
            Assert.Same(parked.transform, inUse.transform.parent);
        }
    }
}
