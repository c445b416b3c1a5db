namespace Eco.Welbeto.PlayerManager
{
	using System;
	using System.Collections.Generic;
	using Eco.Welbeto.Helpers;
	using Newtonsoft.Json;

	/// <summary>
	/// List of all entities used in local commands.
	/// </summary>
	public class Entities
	{
		/// <summary>
		/// Entity container to evaluate IP address response with additional info.
		/// </summary>
		public class IPLocation
		{
			/// <summary>IP-API code.</summary>
			public string StatusCode { get; set; }

			/// <summary>IP-API status message. If empty, check StatusCode.</summary>
			public string StatusMessage { get; set; }

			/// <summary>IP Address of the user.</summary>
			public string IPAddress { get; set; }

			/// <summary>Country or nation of the user.</summary>
			public string CountryName { get; set; }

			/// <summary>CountryCode==AlphaCode.</summary>
			public string CountryCode { get; set; }

			/// <summary>City of residence.</summary>
			public string CityName { get; set; }

			/// <summary>Region of residence.</summary>
			public string RegionName { get; set; }

			/// <summary>Zip Code.</summary>
			public string ZipCode { get; set; }

			/// <summary>Latitude for GPS placement.</summary>
			public string Latitude { get; set; }

			/// <summary>Longitude for GPS placement.</summary>
			public string Longitude { get; set; }

			/// <summary>Time zone of the user.</summary>
			public string TimeZone { get; set; }
		}
	}
}
