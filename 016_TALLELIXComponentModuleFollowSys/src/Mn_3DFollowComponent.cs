using UnityEngine;

namespace TALLELIX.ComponentModule.FollowSystem
{
    public partial class Mn_3DFollowComponent : Mn_GameObjectFollowComponent<Transform>
    {
    }
}
