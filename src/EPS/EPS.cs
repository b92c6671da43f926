using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Devices;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EPS
{
	/// <summary>
	/// Provides access to the status and activation of controller units.
	/// </summary>
	public class EPS : RobotClient
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		internal EPS(Controller controller)
			: base(controller.Url, controller.RCP)
		{
		}

		/// <summary>
		/// Returns a list of the current status of the units.
		/// </summary>
		/// <returns></returns>
		public UnitStatus[] GetStatus()
		{
			string value;
			List<UnitStatus> units = new List<UnitStatus>();

			RCP.Get(Url, "PSC_Units", "", out value);
			// The reply must begin with "-noelts " in any letter case; any other reply gives an
			// empty array rather than an exception.
			if (!value.StartsWith("-noelts ", StringComparison.OrdinalIgnoreCase))
			{
				return units.ToArray();
			}
			value = value.Substring("-noelts ".Length);
			string[] items = value.Split('\t');
			// The first tab-separated field is the unit count, so fewer than two fields means no
			// unit entries to read.
			if (items.Length < 2) return units.ToArray();
			int count = int.Parse(items[0]);
			// Reads at most count entries and never past the fields actually received; with count
			// 5 and 3 fields, only items 1 and 2 are read.
			for (int i = 1; i < System.Math.Min(count + 1, items.Length); i++)
			{
				string[] item = items[i].Split(';');
				// Entries with fewer than two ';' fields are skipped. A third field becomes the
				// call status, otherwise it is 0.
				if (item.Length > 1)
				{
					UnitStatus us;
					if (item.Length > 2)
					{
						us = new UnitStatus(this, uint.Parse(item[0]), uint.Parse(item[1]), uint.Parse(item[2]));
					}
					else
					{
						us = new UnitStatus(this, uint.Parse(item[0]), uint.Parse(item[1]));
					}
					units.Add(us);
				}
			}
			return units.ToArray();
		}

		/// <summary>
		/// Activates the specified unit.
		/// </summary>
		/// <param name="unit">The ID of the unit.</param>
		/// <param name="code">The configuration code.</param>
		/// <returns>The status of the activation call.</returns>
		public uint Activate(uint unit, int code)
		{
			StringBuilder args = new StringBuilder();
			args.Append("-UnitID ");
			args.Append(unit);
			// The length sent is always 4, and code is appended as its decimal text.
			args.Append(" -ConfigCodeLength 4");
			args.Append(" -ConfigCode ");
			args.Append(code);
			string value;
			// Only the status of the set call is returned; the reply text is discarded.
			uint status = RCP.Set(Url, "PSC_Units", args.ToString(), out value);
			return status;
		}
	}

	/// <summary>
	/// Represents the status of a unit.
	/// </summary>
	public class UnitStatus : RobotClient
	{
		private uint m_UnitID;
		private uint m_Status;
		private uint m_CallStatus;

		/// <summary>
		/// Gets the ID of this unit.
		/// </summary>
		public uint ID
		{
			get { return m_UnitID; }
		}

		/// <summary>
		/// Gets the status of this unit.
		/// </summary>
		public Status Status
		{
			get { return (Status)m_Status; }
		}

		/// <summary>
		/// Standard constructor.
		/// </summary>
		internal UnitStatus(EPS eps, uint unitId, uint status)
			: this(eps, unitId, status, 0)
		{
		}

		/// <summary>
		/// Standard constructor.
		/// </summary>
		internal UnitStatus(EPS eps, uint unitId, uint status, uint callStatus)
			: base(eps.Url, eps.RCP)
		{
			m_UnitID = unitId;
			m_Status = status;
			m_CallStatus = callStatus;
		}
	}
}
