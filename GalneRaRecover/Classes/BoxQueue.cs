/*
 * Data record for one queued key-box job, tying a numbered box to a kiosk and an inventory entry,
 * with status, request type and timestamps.
 */
using System;

namespace GalneRa.Recover.Classes {
	public class BoxQueue {

		public Int32 BoxNumber { get; set; }
		public Guid ID { get; set; }
		public Guid KioskID { get; set; }
		public Guid BoxInventoryID { get; set; }
		public Boolean IsOpen { get; set; }
		public Int32 Status { get; set; }
		public DateTime? JobDate { get; set; }
		public int RequestType { get; set; }
		public DateTime Created { get; set; }
	}
}
