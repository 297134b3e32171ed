using UnityEngine;

namespace TALLELIX.Template
{
    /// <summary>
    /// Unity refuses a second instance of this component on the same game object, so the label is
    /// unique per object.
    /// </summary>
    [DisallowMultipleComponent]
    public class Mn_ModuleTemplateExample : MonoBehaviour
    {
        /// <summary>
        /// Serialized so the label stays editable in the Inspector while remaining private to code.
        /// </summary>
        [SerializeField]
        private string exampleLabel = "Template Example";

        /// <summary>
        /// Returns the authoring label configured on the component.
        /// </summary>
        /// <returns>The configured module label.</returns>
        public string GetExampleLabel()
        {
            return exampleLabel;
        }
    }
}
