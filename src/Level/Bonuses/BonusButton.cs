/*
 * A bonus button with three phases: ready, active and cooling down. Show sets the bonus and must
 * come before the first click, since OnClick dispatches Requested with that bonus. Update counts
 * the active time down, then dispatches Released and starts the cooldown, which it also counts
 * down. Each frame it sets the button's interactable flag to match the phase.
 */
using System;
using Belmera.Common.Events;
using Belmera.Game.Bonuses;
using UnityEngine;
using UnityEngine.UI;

namespace Level.Bonuses
{
    /// <summary>
    /// A click requests the bonus; it is released after the bonus time, then the button waits out
    /// its cooldown.
    /// </summary>
    public class BonusButton : MonoBehaviour
    {
        [SerializeField] private float _bonusTime;
        [SerializeField] private float _cooldownTime;

        private Bonus _bonus;
        private bool _active;
        private float _activeLeft;
        private float _cooldownLeft;

        public void Show(Bonus bonus)
        {
            _bonus = bonus;
            gameObject.SetActive(true);
        }

        public void OnClick()
        {
            // A click while the bonus is active or cooling down is ignored, so a second Requested
            // never goes out before the Released.
            if (_active || _cooldownLeft > 0)
            {
                return;
            }
            _active = true;
            _activeLeft = _bonusTime;
            EventManager.Instance.DispatchEvent(new BonusEvent(BonusEventType.Requested, _bonus));
        }

        public void DecreaseCooldown(float seconds)
        {
            // Clamped at zero: 3 seconds left minus 5 gives 0, and the button is ready on the next
            // frame.
            _cooldownLeft = Math.Max(0, _cooldownLeft - seconds);
        }

        private void Update()
        {
            if (_active)
            {
                _activeLeft -= Time.deltaTime;
                // The phase ends on the first frame that takes the remainder to zero or below, so
                // it can last up to one frame longer than _bonusTime.
                if (_activeLeft <= 0)
                {
                    _active = false;
                    // The cooldown starts at release, not at the click; the else branch keeps it
                    // from being counted down in this same frame.
                    _cooldownLeft = _cooldownTime;
                    EventManager.Instance.DispatchEvent(new BonusEvent(BonusEventType.Released, _bonus));
                }
            }
            else if (_cooldownLeft > 0)
            {
                // This can go slightly below zero, which still counts as ready.
                _cooldownLeft -= Time.deltaTime;
            }
            var button = GetComponent<Button>();
            if (button != null)
            {
                // Without a Button the timers still run; OnClick's own check is then all that
                // blocks early clicks.
                button.interactable = !_active && _cooldownLeft <= 0;
            }
        }
    }
}
