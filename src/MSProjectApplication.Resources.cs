/*
 * Converts a JSON array of resource records into RenriVioRes objects, returning null for null
 * input. Each element is read dynamically. The name goes through
 * ReplaceResourceNameSpecialCharacter, flags and numbers are parsed leniently with fallback
 * defaults, and the cost rate list is deserialized separately. The raw Fields object is kept
 * alongside the mapped values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Project_and_RenriVio_Synch
{
	internal partial class MSProjectApplication
	{
		/// <summary>
		/// Turns the service's JSON resource list into RenriVioRes records. Returns null when the
		/// input is null and an empty list when the array is empty. Inactive resources are left out
		/// unless includeInactive is set.
		/// </summary>
		private List<object> ConstructResources(dynamic renriVioResources, bool includeInactive = false)
		{
			if (renriVioResources == null)
			{
				return null;
			}
			List<object> list = new List<object>();
			bool isInactive = false;
			bool isGeneric = false;
			foreach (dynamic resource in JsonConvert.DeserializeObject(renriVioResources))
			{
				MSProjectApplication.RenriVioRes renriVioRes = new MSProjectApplication.RenriVioRes();
				string name = ReplaceResourceNameSpecialCharacter(resource.name.ToString());
				renriVioRes.Name = name;
				renriVioRes.Userid = resource.userid.ToString();
				// TryParse always writes its out argument, so an unparseable Inactive value sets
				// isInactive to false and the resource is treated as active. No value carries over
				// between iterations.
				if (bool.TryParse(resource.Inactive.ToString(), out isInactive))
				{
					renriVioRes.Inactive = isInactive;
				}
				if (includeInactive || !isInactive)
				{
					if (bool.TryParse(resource.Generic.ToString(), out isGeneric))
					{
						renriVioRes.Generic = isGeneric;
					}
					string email = "";
					if (resource.Fields["mail"] != null)
					{
						email = resource.Fields["mail"].ToString();
					}
					renriVioRes.Email = email;
					decimal cost = 0m;
					// A missing, empty or unparseable value leaves 0. For example, a Cost of "abc"
					// yields 0 because TryParse resets the out value on failure.
					if (resource.Fields["Cost"] != null && resource.Fields["Cost"].ToString() != "")
					{
						decimal.TryParse(resource.Fields["Cost"].ToString(), out cost);
					}
					renriVioRes.Cost = cost;
					decimal quantity = 0m;
					if (resource.Fields["Quantity"] != null && resource.Fields["Quantity"].ToString() != "")
					{
						decimal.TryParse(resource.Fields["Quantity"].ToString(), out quantity);
					}
					renriVioRes.Quantity = quantity;
					string financialResourceType = string.Empty;
					if (resource.Fields["OP_Financial_ResourceType"] != null && resource.Fields["OP_Financial_ResourceType"].ToString() != "")
					{
						financialResourceType = resource.Fields["OP_Financial_ResourceType"].ToString();
					}
					renriVioRes.OP_Financial_ResourceType = financialResourceType;
					string resourceType = string.Empty;
					if (resource.Fields["Resource_ResourceType"] != null && resource.Fields["Resource_ResourceType"].ToString() != "")
					{
						// The type is stored lowercased, so "Work" becomes "work".
						resourceType = resource.Fields["Resource_ResourceType"].ToString().ToLower();
					}
					renriVioRes.Resource_ResourceType = resourceType;
					List<MSProjectApplication.RenriVioCostRateEntry> objCostRate = null;
					if (resource.CostRate != null)
					{
						// A malformed CostRate string is swallowed and leaves CostRate null
						// instead of failing the whole list.
						try
						{
							string costRateStr = resource.CostRate.ToString();
							if (!string.IsNullOrEmpty(costRateStr))
							{
								objCostRate = JsonConvert.DeserializeObject<List<MSProjectApplication.RenriVioCostRateEntry>>(costRateStr);
							}
						}
						catch
						{
						}
					}
					renriVioRes.CostRate = objCostRate;
					object fields = null;
					if (resource.Fields != null)
					{
						// The dynamic Fields object is kept as is, so entries not mapped above
						// stay reachable.
						fields = resource.Fields;
					}
					renriVioRes.Fields = fields;
					list.Add(renriVioRes);
				}
			}
			return list;
		}
	}
}
