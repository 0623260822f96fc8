/*
 * Reports a landed face: the GameObject's name is the face number, sent through Landed on contact.
 */
using System;
using UnityEngine;

namespace DiceSuite
{
    [RequireComponent(typeof(SphereCollider))]
    public class DieTrigger : MonoBehaviour
    {
        public Action<int> Landed = (int a) => { };
        int face;
        public SphereCollider trigger { get; private set; }
        private void Awake()
        {
            // The name must parse as an integer, or Int32.Parse throws here.
            face = Int32.Parse(this.gameObject.name);
            trigger = GetComponent<SphereCollider>();
        }
        private void OnTriggerEnter(Collider other)
        {
            Landed?.Invoke(face);
            // Disabling the collider stops later contacts from reporting the face again.
            trigger.enabled = false;
        }
    }
}
