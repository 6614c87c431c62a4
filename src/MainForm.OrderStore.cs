/*
 * Adds two static collections for order tracking to the partial MainForm: a set of signal id
 * strings and a string-keyed map of OrderInfo values.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Management;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NetTrader.Indicator;
using System.Security.Cryptography;
using static System.Collections.Specialized.BitVector32;
using System.Net.Http;
using System.Security.Policy;

namespace ZalsaDex
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region Order

		/// <summary>
		/// Static, so one set is shared by every MainForm in the process; each id is stored once.
		/// </summary>
		private static HashSet<string> processedSignalIds = new HashSet<string>();

		/// <summary>
		/// ConcurrentDictionary permits adds and lookups from several threads without an outside
		/// lock.
		/// </summary>
		private static ConcurrentDictionary<string, OrderInfo> BEFORE_ORDER_STORE = new ConcurrentDictionary<string, OrderInfo>();

		#endregion
	}

}
