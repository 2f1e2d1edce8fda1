/*
 * Plays one particle effect when a bonus is requested and another when it is released, but only
 * for event targets whose name contains "Tuck". Each effect is instantiated on its first use at
 * this object's position plus the offset, with its scale multiplied by scaleFactor. Later events
 * reactivate the cached instance instead of creating a new one. The bonus listener is added in
 * OnEnable and removed in OnDisable, and the removal tolerates a missing EventManager instance.
 */
using Belmera.Common.Events;
using Belmera.Game.Bonuses;
using UnityEngine;
using Belmera.Utils.Singleton;
using Random = System.Random;

public  class GeneratorsBonusParticles : MonoBehaviour
{
    [SerializeField] private GameObject enableParticlesPrefab;
    [SerializeField] private GameObject disableParticlesPrefab;
    [SerializeField] private Vector3 position;
    [SerializeField] private float scaleFactor = 1f;
    /// <summary>
    /// Cached effect instances, null until the first matching event.
    /// </summary>
    GameObject enableParticles;
    GameObject disableParticles;
    private void OnEnable()
    {
        SceneSingleton<EventManager>.Instance.AddEventListener<BonusEvent>(OnBonusEvent);
    }

    private void OnBonusEvent(BonusEvent obj)
    {
        if (obj.EventSubtype == BonusEventType.Requested && obj.Target.name.Contains("Tuck"))
        {
            if (enableParticles == null)
            {
                enableParticles = Instantiate(enableParticlesPrefab, transform.position+position, Quaternion.identity);
                // Multiplies the prefab's own scale, so a scaleFactor of 2 doubles whatever scale
                // the prefab already has.
                enableParticles.transform.localScale *= scaleFactor;
            }
            else
            {
                enableParticles.SetActive(true);
            } 
        }
        
        if (obj.EventSubtype == BonusEventType.Released && obj.Target.name.Contains("Tuck"))
        {
            if (disableParticles == null)
            {
                disableParticles = Instantiate(disableParticlesPrefab, transform.position+position, Quaternion.identity);
                disableParticles.transform.localScale *= scaleFactor;
            }
            else
            {
                disableParticles.SetActive(true);
            }
        }
    }

    private void OnDisable()
    {
        SceneSingleton<EventManager>.Instance?.RemoveEventListener<BonusEvent>(OnBonusEvent);
    }
    private void OnDrawGizmosSelected()
    {
        // Marks the spawn point in the editor while this object is selected.
        Gizmos.DrawSphere(transform.position+position, .1f);
    }
}
