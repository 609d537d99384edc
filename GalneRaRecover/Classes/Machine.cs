using System;

namespace GalneRa.Recover.Classes
{
    /// <summary>
    /// A kiosk machine belonging to a club. LastContact is nullable, so callers must handle a
    /// machine with no recorded contact time.
    /// </summary>
    public class Machine
    {
        #region Properties

        /// <summary>
        /// Gets or sets an identifier that uniquely identifies this instance
        /// </summary>
        public Guid GUID { get; set; }

        /// <summary>
        /// Gets or sets the foreign key to the Club that owns this entity
        /// </summary>
        public Guid Club_GUID { get; set; }

        /// <summary>
        /// Gets or sets the given name of this machine
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the custom name of this machine
        /// </summary>
        public string CustomName { get; set; }

        /// <summary>
        /// Date and time that this machine last contacted the system
        /// </summary>
        public DateTime? LastContact { get; set; }

        /// <summary>
        /// MAC Address of the machine
        /// </summary>
        public string MAC_Address { get; set; }

        #endregion
    }
}
