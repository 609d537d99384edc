/*
 * Holds one keybox's status: locked and used flags per box as integer lists, the last status time,
 * and whether the keybox responds.
 */
using System;
using System.Collections.Generic;

namespace GalneRa.Recover.Classes
{
    public class KeyboxStatus
    {
        public Guid KeyboxID { get; set; }
        public DateTime LastStatusResult { get; set; }
        public List<int> BoxLockedState { get; set; }
        public List<int> BoxUsedState { get; set; }
        public bool KeyboxIsResponding { get; set; }
        
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them without a null
        /// check.
        /// </summary>
        public KeyboxStatus()
        {
            BoxLockedState = new List<int>();
            BoxUsedState = new List<int>();
        }
    }
}
