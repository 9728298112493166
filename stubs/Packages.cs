// Stand-ins for the UGUI, TextMeshPro and Cinemachine packages: there is no screen here, so they
// keep the state the game sets for the example to show.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour { }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; } = "";
        public int maxVisibleCharacters { get; set; } = 99999;

        public void SetText(string sourceText) => text = sourceText;
    }
}

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour { }

    // Put on the main camera: moves it to the enabled virtual camera every frame.
    public class CinemachineBrain : MonoBehaviour
    {
        private void Update()
        {
            foreach (var virtualCamera in Engine.Live<CinemachineVirtualCamera>())
                transform.position = virtualCamera.transform.position;
        }
    }
}
