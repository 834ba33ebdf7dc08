using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerExtend : CanvasScaler
{
}

/// <summary>
/// Holds the notice tip that GameLaunch instantiates under LaunchLayer.
/// </summary>
public class UINoticeTip : MonoSingleton<UINoticeTip>
{
    public GameObject UIGameObject;
}

public class AudioManager : MonoBehaviour
{
}

public class SceneCameraAdapter : MonoBehaviour
{
}

public class ResolutionAdapter : MonoBehaviour
{
}

namespace SDK
{
    public class PurchaseManager : MonoBehaviour
    {
    }
}
