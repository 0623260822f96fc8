/*
 * Raises its UnityEvent on every collision unless IgnoreOnCollisionEnter is set.
 */
using UnityEngine.Events;
using UnityEngine;

namespace DiceSuite
{
    public class DieCollide : MonoBehaviour
    {
        public bool IgnoreOnCollisionEnter;
        public UnityEvent OnCollisionEvents;

        private void OnCollisionEnter(Collision collision)
        {
            if (IgnoreOnCollisionEnter)
            {
                return;
            }

            OnCollisionEvents?.Invoke();
        }
    }
}
