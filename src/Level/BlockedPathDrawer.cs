/*
 * Animates a trail of icons along the navigation path from a point to the nearest free waypoint of
 * a work component, then removes the icons one by one. Show stops any running animation, frees the
 * icons already shown and starts ShowPoints. ShowPoints pops path points from a shared stack,
 * walks along them in half-unit steps through PlacePoint and places a cached icon at each step.
 * After a marker entry in the path, the icons switch to a blocked look. Icons come from
 * PrefabsCache, so Init must run before Show.
 */
using System.Collections;
using System.Collections.Generic;
using Belmera.Game.LevelObject.Components.Work;
using Belmera.Game.NavGraph;
using Belmera.Utils.Cache;
using Belmera.Utils.Singleton;
using UnityEngine;

namespace Level
{
    public class BlockedPathDrawer : SceneSingleton<BlockedPathDrawer>
    {
        [SerializeField]
        private GameObject _blockedIcon;
        
        [SerializeField]
        private GameObject _crossIcon;
        
        [SerializeField]
        private GameObject _freeIcon;

        private List<CachablePrefab> _points;

        private Coroutine _pointsCoroutine;

        private CachablePrefab _blockedIconCachable;
        
        private CachablePrefab _crossIconCachable;
        
        private CachablePrefab _freeIconCachable;

        private Stack<Vector2> _pathStack;

        protected override void Init()
        {
            _blockedIconCachable = _blockedIcon.GetComponent<CachablePrefab>();
            _crossIconCachable = _crossIcon.GetComponent<CachablePrefab>();
            _freeIconCachable = _freeIcon.GetComponent<CachablePrefab>();
            
            // Registers each icon prefab with the scene's prefab cache so that instances can later
            // be taken from it and returned.
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Utils.Cache.PrefabsCache>.Instance.CheckPrefabForCache(_blockedIconCachable, 1);
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Utils.Cache.PrefabsCache>.Instance.CheckPrefabForCache(_crossIconCachable, 1);
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Utils.Cache.PrefabsCache>.Instance.CheckPrefabForCache(_freeIconCachable, 1);
            
            _points = new List<CachablePrefab>();
            _pathStack = new Stack<Vector2>();
        }

        public void Show(WorkComponent workComponent, NavGraphPoint basePoint)
        {
            // Only one trail animates at a time. A running show or hide coroutine is stopped, and
            // its icons are freed before the new trail starts.
            if (_pointsCoroutine != null)
            {
                StopCoroutine(_pointsCoroutine);
            }
            ClearPoints();
            _pointsCoroutine = StartCoroutine(ShowPoints(workComponent, basePoint));
        }

        private IEnumerator ShowPoints(WorkComponent workComponent, NavGraphPoint basePoint)
        {
            var waitForFixedUpdate = new WaitForSeconds(0.0066f);
            var result = workComponent.GetNearestFreeWaypointWithDistance(basePoint.AffectedEdges, true);
            // GetPath fills _pathStack, and each Pop below takes the next point to walk toward.
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Game.NavGraph.NavGraph>.Instance.GetPath(basePoint.AffectedEdges, result.Item1, _pathStack, true);
            Vector2? nextPoint = _pathStack.Pop();
            var oldPointPosition = (Vector2) basePoint.transform.position;
            var nowPathIsBlocked = false;
            var cross = false;
            while (nextPoint != null)
            {
                // Each outer pass walks 0.5 units from the last placed position, possibly across
                // several path points, and places one icon where that distance runs out.
                var delta = 0.5f;
                do
                {
                    // PlacePoint returns the distance left over after reaching the target. A
                    // positive leftover carries on toward the next popped point. For example, from
                    // (0,0) toward (0.3,0) with 0.5, the position becomes (0.3,0) and 0.2 is
                    // carried over.
                    delta = PlacePoint(nextPoint.Value, delta, ref oldPointPosition);
                    if (delta < float.Epsilon)
                    {
                        // In a do-while, continue jumps to the condition, which fails because
                        // delta is not above epsilon, so the inner loop ends without popping.
                        continue;
                    }
                    if (_pathStack.Count > 0)
                    {
                        nextPoint = _pathStack.Pop();
                        // An entry whose x is float.MaxValue is a marker, not a position. From
                        // then on the path counts as blocked: the next icon uses the cross look
                        // and later ones the blocked look. The real next point is popped after the
                        // marker.
                        if (Mathf.Abs(nextPoint.Value.x - float.MaxValue) < float.Epsilon)
                        {
                            nowPathIsBlocked = true;
                            cross = true;
                            nextPoint = _pathStack.Pop();
                        }
                    }
                    else
                    {
                        nextPoint = null;
                    }
                } while (delta > float.Epsilon && nextPoint != null);

                // An icon is placed only when a step ended on the path. When the path runs out
                // with distance to spare, no icon is added for that remainder.
                if (delta <= float.Epsilon)
                {
                    var point = nowPathIsBlocked ? (cross ? Belmera.Utils.Singleton.SceneSingleton<Belmera.Utils.Cache.PrefabsCache>.Instance.GetCachedInstanceForPrefab(_crossIconCachable) : Belmera.Utils.Singleton.SceneSingleton<Belmera.Utils.Cache.PrefabsCache>.Instance.GetCachedInstanceForPrefab(_blockedIconCachable)) : Belmera.Utils.Singleton.SceneSingleton<Belmera.Utils.Cache.PrefabsCache>.Instance.GetCachedInstanceForPrefab(_freeIconCachable);
                    cross = false;
                    point.transform.SetParent(transform, false);
                    // Icons are children of this object and are positioned in screen space, so the
                    // world position is converted through the main camera.
                    point.transform.position = Camera.main.WorldToScreenPoint(oldPointPosition);
                    _points.Add(point.GetComponent<CachablePrefab>());
                }
                
                yield return waitForFixedUpdate;
            }
            
            yield return new WaitForSeconds(0.2f);
            // Storing the hide coroutine in _pointsCoroutine lets a later Show stop the hiding as
            // well.
            _pointsCoroutine = StartCoroutine(HidePoints());
            yield return null;
        }

        private float PlacePoint(Vector2 target, float delta, ref Vector2 oldPosition)
        {
            var length = Vector2.Distance(oldPosition, target);
            oldPosition = Vector2.MoveTowards(oldPosition, target, delta);
            // A negative result means the target is still that far away. For example, delta 0.5
            // with the target 0.8 away gives -0.3.
            return delta - length;
        }

        private IEnumerator HidePoints()
        {
            var waitForFixedUpdate = new WaitForSeconds(0.0133f);
            while (_points.Count > 0)
            {
                Belmera.Utils.Singleton.SceneSingleton<Belmera.Utils.Cache.PrefabsCache>.Instance.FreeCachedInstance(_points[0]);
                // Icons are freed from the front of the list, in the order they were placed, with
                // a short pause between each.
                _points.RemoveAt(0);
                yield return waitForFixedUpdate;
            }

            yield return null;
        }

        private void ClearPoints()
        {
            while (_points.Count > 0)
            {
                // Unlike HidePoints, this frees every icon at once without waiting.
                Belmera.Utils.Singleton.SceneSingleton<Belmera.Utils.Cache.PrefabsCache>.Instance.FreeCachedInstance(_points[0]);
                _points.RemoveAt(0);
            }
        }
    }
}
