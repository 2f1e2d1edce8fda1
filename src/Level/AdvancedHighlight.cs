/*
 * Extends Highlight so that, while an object is highlighted, its renderers switch from time to
 * time to a gradient material that sweeps a glow across them. StartHighlight applies the material
 * at its start offset and starts Glow. StopHighlight stops the loop, restores HighlightMaterial
 * and releases this instance's slot in the shared counter. ConcurrentGlows is static, so it limits
 * sweeps across every instance together. UpdateGlow maps each renderer into the bounding
 * renderer's space, so one gradient lines up across several separate pieces.
 */
using System.Collections;
using Belmera.Game.LevelObject;
using Belmera.Game.Utils;
using Belmera.Common.Events;
using Belmera.Utils.Singleton;
using UnityEngine;

namespace Level {
    public class AdvancedHighlight : Highlight {
        private static readonly int Offset = Shader.PropertyToID("_Offset");
        private static readonly int Opacity = Shader.PropertyToID("_Opacity");
        private static readonly int GradientTiling = Shader.PropertyToID("_Gradient_tiling");
        private static readonly int GradientOffset = Shader.PropertyToID("_Gradien_offset");
        private static readonly int Rotation = Shader.PropertyToID("_Rotation");
        private static readonly int Tiling = Shader.PropertyToID("_Tiling");
        /// <summary>
        /// The number of instances sweeping right now, shared by all instances.
        /// </summary>
        public static int ConcurrentGlows = 0;
        
        [SerializeField ] private Material _advancedMaterial;
        [SerializeField] private Renderer _boundingRenderer;
        [SerializeField] private float _gradientOpacity;
        [SerializeField] private Vector2 _gradientTiling;
        [SerializeField] private float _gradientRotation;
        private Coroutine _glowCoroutine;
        /// <summary>
        /// True only while this instance is counted in ConcurrentGlows, so a stop decrements the
        /// counter once and never twice.
        /// </summary>
        private bool _glow;

        protected override void Awake() {
            base.Awake();
        }

        private void ShowAdvancedMaterial() {
            // y = -10 is the same starting point the sweep uses.
            var gradientOffset = new Vector4(0, -10, 0, 0);
            UpdateGlow(gradientOffset);
            _glowCoroutine = StartCoroutine(Glow());
        }

        private void HideAdvancedMaterial() {
            if (_glow) {
                ConcurrentGlows--;
                _glow = false;
            }
            // Glow restarts itself and stores each new handle, so this stops whichever loop is
            // current.
            StopCoroutine(_glowCoroutine);
            foreach (var spriteRenderer in Renderers) {
                spriteRenderer.material = HighlightMaterial;
            }
        }

        private IEnumerator Glow() {
                    var wait = new WaitForSeconds(15);
                    var waitForEndOfFrame = new WaitForEndOfFrame();
                    // A random initial delay of 5 to 30 seconds spreads the instances apart in
                    // time.
                    yield return new WaitForSeconds(Random.Range(5f, 30f));
                    // Waits in 15-second steps while four or more are sweeping. The check and the
                    // increment run in the same frame, so at most four sweeps run at once.
                    while (ConcurrentGlows > 3) {
                        yield return wait;
                    }
                    ConcurrentGlows++;
                    _glow = true;
                    var gradientOffset = new Vector4(0, -10, 0, 0);
                    // Moves from -10 to 10 in steps of 0.4 per frame, which takes about 50 frames.
                    while (gradientOffset.y < 10) {
                        yield return waitForEndOfFrame;
                        gradientOffset.y += 0.4f;
                        UpdateGlow(gradientOffset);
                    }

                    _glow = false;
                    ConcurrentGlows--;
                    yield return new WaitForSeconds(Random.Range(20f, 30f));
                    // Starts a fresh coroutine for the next cycle, after a pause of 20 to 30
                    // seconds, and keeps its handle for stopping.
                    _glowCoroutine = StartCoroutine(Glow());
        }

        private void UpdateGlow(Vector4 gradientOffset) {
            for (int i = 0, n = Renderers.Length; i < n; i++) {
                var spriteRenderer = Renderers[i];
                spriteRenderer.material = _advancedMaterial;
                var boundRend = _boundingRenderer.bounds;
                var spriteBounds = spriteRenderer.bounds; 
                // Gives each sprite's share of the bounding box. For example, a sprite 2 wide in
                // bounds 8 wide gives tiling.x = 0.25.
                var tiling = new Vector2(spriteBounds.size.x / boundRend.size.x, spriteBounds.size.y / boundRend.size.y);
                spriteRenderer.material.SetVector(Tiling, tiling);
                var offset = new Vector2();
                // Centers the slice: (1 - 0.25) / 2 = 0.375.
                offset.x = (1 - tiling.x) / 2;
                offset.y = (1 - tiling.y) / 2;
                // Shifts the slice by the center difference. If the bounds span -4..4 and the
                // sprite spans -4..-2, then (0 - (-3)) / 2 * 0.25 = 0.375, and the offset becomes
                // 0, the left edge.
                offset.x -= (_boundingRenderer.bounds.center.x - spriteBounds.center.x) / spriteBounds.size.x * tiling.x;
                offset.y -= (_boundingRenderer.bounds.center.y - spriteBounds.center.y) / spriteBounds.size.y * tiling.y;
                spriteRenderer.material.SetVector(Offset, offset);
                spriteRenderer.material.SetFloat(Opacity, _gradientOpacity);
                spriteRenderer.material.SetVector(GradientTiling, _gradientTiling);
                spriteRenderer.material.SetVector(GradientOffset, gradientOffset);
                spriteRenderer.material.SetFloat(Rotation, _gradientRotation);
            }
        }

        protected override void StartHighlight() {
            base.StartHighlight();
            ShowAdvancedMaterial();
        }

        protected override void StopHighlight() {
            HideAdvancedMaterial();
            base.StopHighlight();
        }
    }
}
