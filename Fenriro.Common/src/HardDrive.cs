/*
 * Holds descriptive text about one hard drive as eleven string fields, each exposed through a
 * plain get/set property with no validation or conversion. Nothing is computed here: every value,
 * including null, is stored exactly as a caller assigns it, and any field never assigned stays
 * null.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;

namespace Fenriro.Common
{
	public class HardDrive 
	{
		private string model;
		private string type;
		private string deviceid;
		private string iface;
		private string signature;
		/// <summary>
		/// Capacity is kept as text, so any size arithmetic or comparison needs parsing first and
		/// must cope with null or non-numeric values.
		/// </summary>
		private string capacity;
		private string pname;
		private string pserial;
		private string pmodel;
		private string ptype;
		private string tag;		
	
		public string Model
		{
			get	{ return model;	}
			set { model = value; }
		}
		
		public string Type 
		{
			get	{ return type; }
			set { type = value; }
		}
		
		public string DeviceID 
		{
			get { return deviceid; }
			set	{ deviceid = value; }
		}
		
		public string Interface 
		{
			get { return iface; }
			set	{ iface = value; }
		}
		
		public string Signature 
		{
			get { return signature; }
			set	{ signature = value; }
		}
		
		public string Capacity 
		{
			get { return capacity; }
			set	{ capacity = value; }
		}

		public string PName 
		{
			get { return pname; }
			set	{ pname = value; }
		}

		public string PSerial 
		{
			get { return pserial; }
			set	{ pserial = value; }
		}
		
		public string PModel 
		{
			get { return pmodel; }
			set	{ pmodel = value; }
		}
		
		public string PType	
		{
			get	{ return ptype; }
			set	{ ptype = value; }
		}

		public string Tag	
		{
			get	{ return tag; }
			set	{ tag = value; }
		}
	}
} 
