/*
 * Showroom turntable for the selected bus: a horizontal drag spins the display rigidbody, a short
 * tap on a player-layer collider plays the bus horn, and after an idle delay the display eases
 * back to a constant idle spin. Select swaps in a new bus model and records each renderer's
 * original colour so Lock can darken it and Unlock restore it. The pointer handlers and Update
 * share mouseDown and mousePosition; colors is null until Select runs, so Lock and Unlock need a
 * prior Select.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Telolet.UI {
    public class BusDisplay : Five.UI.Touchable, IPointerDownHandler, IPointerUpHandler {
        /// <summary>
        /// Seconds left before the idle spin resumes; held at BusDisplayIdleTime every frame while
        /// dragging.
        /// </summary>
        private float touchedTime = 0f;
        private Vector3 firstMousePosition;
        private Vector3 mousePosition;
        private bool mouseDown = false;
        private string currentBus;
        /// <summary>
        /// Original material colours of the current model, keyed by renderer.
        /// </summary>
        private Dictionary<MeshRenderer, Color> colors;

        public AudioSource audioSource;
        public Rigidbody display;
        public float sensitivity;

        public DynamicShadowProjector.DrawTargetObject shadowDrawer;

        public void OnPointerDown(PointerEventData eventData) {
            mouseDown = true;

            mousePosition = Input.mousePosition;
            firstMousePosition = mousePosition;
        }

        public void OnPointerUp(PointerEventData eventData) {
            mouseDown = false;

            mousePosition = Input.mousePosition;

            // Tap test in inches: under 0.1 inch between press and release counts, e.g. 10 px at
            // 160 dpi is 0.0625 in. If Screen.dpi is 0 the result is infinity or NaN and never
            // counts as a tap.
            if (Vector3.Distance(firstMousePosition, mousePosition) / Screen.dpi < 0.1f) {
                var bus = Global.instance.shopData.GetBus(currentBus);

                RaycastHit hit;
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit)) {
                    // The horn plays only when the ray's first hit is on the player layer,
                    // restarting the clip on each tap.
                    if (LayerMask.LayerToName(hit.collider.gameObject.layer) == Global.LayerPlayer) {
                        audioSource.Stop();
                        audioSource.clip = bus.soundTelolet;
                        audioSource.Play();
                    }
                }
            }
        }

        void Update() {
            if (mouseDown) {
                var currentMousePosition = Input.mousePosition;
                // Horizontal drag since last frame in inches; dragging right gives a negative Y
                // angular velocity, scaled by sensitivity.
                var moved = (currentMousePosition.x - mousePosition.x) / Screen.dpi;
                display.angularVelocity = new Vector3(0f, -moved, 0f) * sensitivity;

                mousePosition = currentMousePosition;

                touchedTime = Global.BusDisplayIdleTime;
            } else if (touchedTime <= 0f) {
                // Moves 5% of the way toward the idle spin per frame, so the easing speed depends
                // on frame rate.
                display.angularVelocity = Vector3.Lerp(display.angularVelocity, new Vector3(0f, Global.BusDisplayIdleVelocity, 0f), 0.05f);
            } else {
                touchedTime -= Time.deltaTime;
            }
            // Pins X and Z to zero every frame so the display can't drift sideways, whatever
            // physics does.
            display.transform.position = new Vector3(0, display.transform.position.y, 0f);
        }

        public void Select(ShopData.Bus bus) {
            // Reselecting the shown bus keeps its model and stored colours.
            if (bus.id == currentBus) {
                return;
            }

            if (display.transform.childCount > 0) {
                colors = null;
                // Only child 0 is removed, and Destroy takes effect at the end of the frame.
                Destroy(display.transform.GetChild(0).gameObject);
            }

            var busTransform = GameObject.Instantiate(bus.prefab);
            busTransform.transform.SetParent(display.transform, false);
            busTransform.transform.localPosition = Vector3.zero;

            currentBus = bus.id;

            colors = new Dictionary<MeshRenderer, Color>();
            var renderers = busTransform.GetComponentsInChildren<MeshRenderer>();
            foreach (var renderer in renderers) {
                colors[renderer] = renderer.material.color;
            }

            // The false-then-true toggle runs after the new model is parented, so the shadow
            // drawer's setting is applied again with the new children in place.
            shadowDrawer.renderChildren = false;
            shadowDrawer.renderChildren = true;
        }

        public void Lock() {
            // The bus with id bus_1 is never darkened or restored.
            if (currentBus == "bus_1") {
                return;
            }

            foreach (var kvp in colors) {
                // Scales RGB and alpha alike to 20% of the stored original, so repeated Lock calls
                // don't compound.
                kvp.Key.material.color = kvp.Value * 0.2f;
            }
        }

        public void Unlock() {
            if (currentBus == "bus_1") {
                return;
            }

            foreach (var kvp in colors) {
                kvp.Key.material.color = kvp.Value;
            }
        }
    }
}
