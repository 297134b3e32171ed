using UnityEngine;

namespace TALLELIX.ComponentModule.FollowSystem
{
    public partial class Mn_2DFollowComponent : Mn_GameObjectFollowComponent<RectTransform>
    {
    }
}
