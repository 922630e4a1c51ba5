/*
 * Second fill layered with a Bar, easing to its own value and copying the linked Bar's fill colour
 * with alpha fixed at 0.9.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telolet.UI {
    public class BarMaxLevel : MonoBehaviour {
        public Bar bar;
        public Image fill;
        public float value;

        void Start() {
            fill.fillAmount = value;
            fill.color = new Color(bar.fill.color.r, bar.fill.color.g, bar.fill.color.b, 0.9f);
        }

        void Update() {
            if (fill != null) {
                fill.fillAmount = Mathf.Lerp(fill.fillAmount, value, Time.deltaTime * 5f);
                // Colour is re-read each frame so it follows whatever colour the Bar pushes to its
                // fill.
                fill.color = new Color(bar.fill.color.r, bar.fill.color.g, bar.fill.color.b, 0.9f);
            }
        }
    }
}
