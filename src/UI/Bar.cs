/*
 * Progress bar whose image fill eases toward value every frame, also in edit mode, with
 * FillInstantly to skip the easing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telolet.UI {
    [ExecuteInEditMode]
    public class Bar : MonoBehaviour {
        public Image fill;
        public Color color;
        public float value;

        void Start() {
            fill.fillAmount = value;
        }

        public void FillInstantly() {
            fill.fillAmount = value;
            fill.color = color;
        }

        void Update() {
            if (fill != null) {
                // Closes 5×deltaTime of the gap per frame: at 60 fps about 8% of the remaining gap
                // each frame.
                fill.fillAmount = Mathf.Lerp(fill.fillAmount, value, Time.deltaTime * 5f);
                fill.color = color;
            }
        }
    }
}
