/*
 * Reads the selected tasks of the active Microsoft Project plan and packs them into one dynamic
 * payload. The payload holds a JSON object per task (its assignments and mapped field values), the
 * dependency links where each task is the predecessor, the project summary task's mapped values,
 * and the selected task GUIDs. Each task goes through the same steps in order: record its outgoing
 * links, register the parent of its outline children, collect assignments keyed by the resource's
 * Text30 value, convert mapped fields from Project's minute-based values, then add calendar and
 * constraint keys. A parent lookup only succeeds when the parent comes before its children in the
 * input list. The nonTableACostRateDetected ref flag can be raised here but is never cleared.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Project_and_RenriVio_Synch.Extension;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Tasks = Microsoft.Office.Interop.MSProject.Tasks;
using Assignment = Microsoft.Office.Interop.MSProject.Assignment;
using Calendar = Microsoft.Office.Interop.MSProject.Calendar;
using Resource = Microsoft.Office.Interop.MSProject.Resource;
using Task = Microsoft.Office.Interop.MSProject.Task;

namespace Project_and_RenriVio_Synch
{
	partial class MSProjectApplication
	{

		#region Import Plan(s) - Expects existing ActiveProject with currently loaded Tasks

		/// <summary>
		/// Builds one import payload from the selected tasks: one JSON object per task plus
		/// successor links keyed by task GUID, summary-task field values, the list of selected
		/// GUIDs and the delete flag. All GUIDs are lower-cased so keys line up across these
		/// collections. mappedRenriVioTaskChoicesDict must not be null when fieldsMapped is given,
		/// because ContainsKey is called on it for every mapped field.
		/// </summary>
		private dynamic ConstructTaskForImport(string planID, List<Microsoft.Office.Interop.MSProject.Task> tasksList, Dictionary<string, string> fieldsMapped, Dictionary<string, string> mappedRenriVioTaskChoicesDict, FormTaskImportProgress frm, ref bool hasResourceCalendarMismatch, ref bool nonTableACostRateDetected, bool deleteExistingTasks = true, RenriVioCode opCode = null, List<dynamic> renriVioResources = null)
		{
			// Maps child GUID to parent GUID. Entries come from each processed task's outline
			// children and are read when the child itself is processed, so a child listed before
			// its parent gets an empty TaskParentUID.
			Dictionary<string, string> projTaskUIDParentDict = new Dictionary<string, string>();
			Dictionary<string, List<MPPSuccessors>> mppTaskSuccessorsDict = new Dictionary<string, List<MPPSuccessors>>();
			List<string> explicitlySelectedTaskUIDs = new List<string>();

			// Fallback working-day hours of 08:00 and 17:00. Later code uses only their Hour part
			// to stamp a time onto exported dates.
			DateTime defaultStartTime = DateTime.MinValue.Date.AddHours(8);
			DateTime defaultFinishTime = DateTime.MinValue.Date.AddHours(17);
			bool setTimes = false;

			// Every listed format shows a time of day. When Project's default date format is not
			// one of them, setTimes makes exported dates take the default start or finish hour
			// instead of the time Project holds.
			List<Microsoft.Office.Interop.MSProject.PjDateFormat> reportableDateFormats = new List<Microsoft.Office.Interop.MSProject.PjDateFormat>() { PjDateFormat.pjDate_ddd_hh_mmAM, PjDateFormat.pjDate_ddd_mm_dd_yy_hh_mmAM, PjDateFormat.pjDate_hh_mmAM, PjDateFormat.pjDate_mmmm_dd_yyyy_hh_mmAM, PjDateFormat.pjDate_mmm_dd_hh_mmAM, PjDateFormat.pjDate_mm_dd_yy_hh_mmAM, PjDateFormat.pjDate_Www_dd_yy_hh_mmAM };
			if (!reportableDateFormats.Contains(_App.DefaultDateFormat))
			{
				setTimes = true;
			}
			// hpd stays 8 when the project reports zero or negative hours per day, so converting
			// durations to days never divides by zero.
			double hoursPerDay = _App.ActiveProject.HoursPerDay;
			decimal hpd = 8;
			if (hoursPerDay > 0)
			{
				hpd = (decimal)hoursPerDay;
			}

			// If TryParse fails it sets the out value to DateTime.MinValue. The hour used later
			// then becomes 0, not the 8 or 17 fallback.
			if (_App.ActiveProject.DefaultStartTime != null)
			{
				DateTime.TryParse(_App.ActiveProject.DefaultStartTime.ToString(), out defaultStartTime);
			}

			if (_App.ActiveProject.DefaultFinishTime != null)
			{
				DateTime.TryParse(_App.ActiveProject.DefaultFinishTime.ToString(), out defaultFinishTime);
			}
			dynamic payload = new ExpandoObject();
			payload.CustomMapping = new Dictionary<string, string>();

			dynamic tasks = new Newtonsoft.Json.Linq.JArray();

			// When this document property reads "true" (any casing), no task gets a CalendarId.
			string calendarDefault = GetSavedMPPCustomDocumentPropertyValue("No Calendar Import on Publish", MsoDocProperties.msoPropertyTypeString);

			Dictionary<string, string> calendarResources = new Dictionary<string, string>();
			Dictionary<string, dynamic> resourcesConstructed = new Dictionary<string, dynamic>();

			// Indexes the supplied resources by Userid, keeping the first one per id and skipping
			// empty ids. The cost-rate check below looks them up by an assignment resource's
			// Text30 value.
			if (renriVioResources != null)
			{
				foreach (var opRes in renriVioResources)
				{
					if (!string.IsNullOrEmpty(opRes.Userid) && !resourcesConstructed.ContainsKey(opRes.Userid))
					{
						resourcesConstructed.Add(opRes.Userid, opRes);
					}
				}
			}


			foreach (var t in tasksList)
			{
				string taskName = t.Name;
				string mppTaskUID = t.Guid;
				int taskIndex = t.ID;
				// Recorded for every task in the list, whatever links or fields it turns out to
				// have.
				explicitlySelectedTaskUIDs.Add(mppTaskUID.ToLower());

				if (t.TaskDependencies != null)
				{
					List<MPPSuccessors> taskPredecessors = new List<MPPSuccessors>();
					// TaskDependencies holds links in both directions. Only links where this task
					// is the From side are kept, so each link is stored once, under its
					// predecessor.
					foreach (Microsoft.Office.Interop.MSProject.TaskDependency dependency in t.TaskDependencies)
					{
						string fromGUID = dependency.From.Guid.ToLower();
						string toGUID = dependency.To.Guid.ToLower();
						if (fromGUID == mppTaskUID.ToLower())
						{
							int linkType = 2;

							// Link types map to codes: start-to-start 0, start-to-finish 1,
							// finish-to-start 2, finish-to-finish 3. Any other value keeps 2.
							switch (dependency.Type.ToString())
							{
								case "pjFinishToFinish":
									linkType = 3;
									break;
								case "pjFinishToStart":
									linkType = 2;
									break;
								case "pjStartToStart":
									linkType = 0;
									break;
								case "pjStartToFinish":
									linkType = 1;
									break;
							}

							// Lag is read as minutes and turned into working days. With 8 hours
							// per day, a lag of 960 gives 960 / (8 * 60) = 2, hence LagUnit "d".
							dynamic lag = double.Parse(dependency.Lag.ToString()) / (hoursPerDay * 60);

							MPPSuccessors plannedSuccessor = new MPPSuccessors();
							plannedSuccessor.From = fromGUID;
							plannedSuccessor.To = toGUID;
							plannedSuccessor.Type = linkType;
							plannedSuccessor.Lag = (double)lag;
							plannedSuccessor.LagUnit = "d";
							plannedSuccessor.Bidirectional = false;


							taskPredecessors.Add(plannedSuccessor);
						}
					}

					// A task listed twice replaces its earlier link list. Any task whose
					// TaskDependencies is not null gets an entry, even an empty one.
					if (!mppTaskSuccessorsDict.ContainsKey(mppTaskUID.ToLower()))
					{
						mppTaskSuccessorsDict.Add(mppTaskUID.ToLower(), taskPredecessors);
					}
					else
					{
						mppTaskSuccessorsDict[mppTaskUID.ToLower()] = taskPredecessors;
					}
				}

				if (t.OutlineChildren != null)
				{
					foreach (Task child in t.OutlineChildren)
					{
						if (!projTaskUIDParentDict.ContainsKey(child.Guid.ToLower()))
						{
							projTaskUIDParentDict.Add(child.Guid.ToLower(), mppTaskUID.ToLower());
						}
						else
						{
							projTaskUIDParentDict[child.Guid.ToLower()] = mppTaskUID.ToLower();
						}
					}
				}

				Dictionary<string, MPPTaskAssignment> taskAssignments = new Dictionary<string, MPPTaskAssignment>();
				// Assignments are keyed by the resource's Text30 value. Resources without one are
				// skipped, and a second assignment with the same Text30 on this task is ignored.
				foreach (Assignment a in t.Assignments)
				{
					Resource res = a.Resource;
					if (!string.IsNullOrEmpty(res.Text30))
					{
						if (!taskAssignments.ContainsKey(res.Text30))
						{
							// Units
							// For Tasks, the Units Assignment field shows the number of units being assigned to a task.
							// For Assignments, the Units Assignment field shows the percentage of the maximum units the resource can provide.
							decimal mppU = 0;
							decimal pEffort = 0;
							decimal mppCost = 0;
							decimal mppTaskDuration = 0;
							if (a.Units != null)
							{
								// Values are read through their string form; a value that does not
								// parse leaves 0.
								decimal.TryParse(string.Format("{0}", a.Units), out mppU);
							}

							// Work
							// For Tasks, the Work Assignment field shows the amount of work required to complete the task.
							// For Assignments, the Work Assignment field shows the amount of work required for a resource to complete the task.
							if (a.Work != null)
							{
								decimal.TryParse(string.Format("{0}", a.Work), out pEffort);
								if (pEffort != 0)
								{
									// Work arrives in minutes and is stored as hours rounded to
									// two places, so 150 becomes 2.5.
									pEffort = Math.Round(pEffort / 60, 2);
								}

							}

							// Cost
							// For Tasks, the Cost Assignment field shows the sum of the resource costs plus any fixed costs.
							// For Assignments, the Cost Assignment field shows the sum of the cost of the resource or multiple costs on a resource's rate table.
							if (a.Cost != null)
							{
								decimal.TryParse(string.Format("{0}", a.Cost), out mppCost);
							}

							// Duration
							// For Tasks, the Duration Assignment field shows the time between the start and the finish of the task. 
							// For Assignments, the Duration Assignment field shows the amount of time from when the resource starts work on the task to when it finishes.
							if (t.Duration != null)
							{
								// Task duration is also in minutes, is converted the same way, and
								// is copied into every assignment of this task.
								decimal.TryParse(string.Format("{0}", t.Duration), out mppTaskDuration);
								if (mppTaskDuration != 0)
								{
									mppTaskDuration = Math.Round(mppTaskDuration / 60, 2);
								}

							}

							MPPTaskAssignment opA = new MPPTaskAssignment();
							// Material resources carry the units as a quantity, cost resources
							// carry the cost, and all other types carry units. Every type keeps
							// the work and the task duration.
							if (a.ResourceType == PjResourceTypes.pjResourceTypeMaterial)
							{
								// Count
								opA.MPPQuantity = mppU;
								opA.MppWork = pEffort;
								opA.MppTaskDuration = mppTaskDuration;
							}
							else if (a.ResourceType == PjResourceTypes.pjResourceTypeCost)
							{
								// Cost	
								opA.MPPCost = mppCost;
								opA.MppWork = pEffort;
								opA.MppTaskDuration = mppTaskDuration;
							}
							else
							{
								// Work
								opA.MppUnit = mppU;
								opA.MppWork = pEffort;
								opA.MppTaskDuration = mppTaskDuration;
							}

							// Once the shared flag is true it stays true, and the check is skipped
							// for later assignments and tasks. It is raised when the assignment
							// uses a cost rate table other than the first and the matching
							// supplied resource has at least one CostRate entry. Any error here is
							// ignored.
							if (!nonTableACostRateDetected)
							{
								try
								{
									if ((int)(a.CostRateTable) != 0)
									{
										bool hasCostRates = false;
										if (resourcesConstructed.ContainsKey(res.Text30))
										{
											dynamic resourceInfo = resourcesConstructed[res.Text30];
											if (resourceInfo.CostRate != null && resourceInfo.CostRate.Count > 0)
											{
												hasCostRates = true;
											}
										}
										if (hasCostRates)
										{
											nonTableACostRateDetected = true;
										}
									}
								}
								catch
								{

								}

							}

							// Only material assignments get per-day segments, built from daily
							// work and daily peak units over the assignment's span. A failure
							// keeps the segments gathered so far and moves on to storing the
							// assignment.
							if (a.ResourceType == PjResourceTypes.pjResourceTypeMaterial) // Material Resource Type
							{
								// Timescale Data
								try
								{
									DateTime startDate = (DateTime)a.Start;
									DateTime finishDate = (DateTime)a.Finish;
									TimeScaleValues tsQuantity = a.TimeScaleData(startDate, finishDate, PjAssignmentTimescaledData.pjAssignmentTimescaledPeakUnits, PjTimescaleUnit.pjTimescaleDays);
									TimeScaleValues tsAssWork = a.TimeScaleData(startDate, finishDate, PjAssignmentTimescaledData.pjAssignmentTimescaledWork, PjTimescaleUnit.pjTimescaleDays);

									Dictionary<DateTime, decimal> effortHoursByDay = new Dictionary<DateTime, decimal>();
									foreach (TimeScaleValue tsv in tsAssWork)
									{
										if (tsv.StartDate != null)
										{
											string tsvString = tsv.Value != null ? tsv.Value.ToString() : string.Empty;
											decimal taskUnits;

											// Daily work text has "m" and "h" stripped and is
											// taken as minutes, so "90" becomes 1.5 hours. Values
											// that fall on the same calendar day are summed.
											if (decimal.TryParse(tsvString.Replace("m", "").Replace("h", "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out taskUnits))
											{
												DateTime tsvDate = ((DateTime)tsv.StartDate).Date;
												decimal uSum = Math.Round(taskUnits / 60, 2);

												if (!effortHoursByDay.ContainsKey(tsvDate))
												{
													effortHoursByDay.Add(tsvDate, uSum);
												}
												else
												{
													effortHoursByDay[tsvDate] += uSum;
												}
											}
										}
									}
									foreach (TimeScaleValue tsv in tsQuantity)
									{
										if (tsv.StartDate != null)
										{
											string tsvString = tsv.Value != null ? tsv.Value.ToString() : string.Empty;
											decimal taskUnits;
											// Peak units have "%" stripped, and the parsed number
											// is multiplied by 100 for Units. The day's work hours
											// are looked up by date and are 0 if none were
											// recorded.
											if (decimal.TryParse(tsvString.Replace("%", "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out taskUnits))
											{

												DateTime tsvDate = ((DateTime)tsv.StartDate).Date;

												decimal effortHours = 0;
												effortHoursByDay.TryGetValue(tsvDate, out effortHours);

												// A day gets a segment only if it has units or work.
												// The segment's start and end come from the project
												// calendar's working hours for that day, falling
												// back to the default start and finish hours.
												if (taskUnits != 0 || effortHours != 0)
												{
													Calendar taskCalendar = _App.ActiveProject.Calendar;
													// Get Calendar Working Times
													(DateTime? calendarStart, DateTime? calendarEnd) = GetCalendarWorkingHours(taskCalendar, tsvDate);

													DateTime segStart = calendarStart ?? tsvDate.Date.AddHours(defaultStartTime.Hour);
													DateTime segFinish = calendarEnd ?? tsvDate.Date.AddHours(defaultFinishTime.Hour);


													opA.Segments.Add(new MPPAssignmentSegment() { Start = segStart, Due = segFinish, Units = (taskUnits * 100), Effort = effortHours });
												}
											}
										}
									}
								}
								catch (Exception)
								{

								}
							}
							taskAssignments.Add(res.Text30, opA);
						}
					}
				}

				Dictionary<string, dynamic> mappedRes = new Dictionary<string, dynamic>();

				// Each mapped Project field name, with spaces added where the list requires,
				// becomes a task field constant. The duration-text field is skipped and gets no
				// key at all.
				if (fieldsMapped != null)
				{
					foreach (var f in fieldsMapped)
					{
						if (!mappedRes.ContainsKey(f.Key))
						{
							string fieldName = f.Value;
							if (MSProjectFields.FieldsNeedingSpaces.Contains(f.Value))
							{
								fieldName = AddSpacesToFieldName(fieldName);
							}

							Microsoft.Office.Interop.MSProject.PjField pjPlanField = _App.FieldNameToFieldConstant(fieldName, Microsoft.Office.Interop.MSProject.PjFieldType.pjTask);

							if (pjPlanField != PjField.pjTaskDurationText)
							{
								string pValue = t.GetField(pjPlanField);

								// Null, empty or "NA" text is sent as an empty string.
								if (pValue != null && !string.IsNullOrEmpty(pValue) && pValue != "NA")
								{
									// For choice fields, the stored JSON maps keys to labels, and
									// the key whose label equals the Project text is sent. If no
									// label matches, the default pair's null key is sent.
									if (mappedRenriVioTaskChoicesDict.ContainsKey(f.Key))
									{
										string pChoiceValue = mappedRenriVioTaskChoicesDict[f.Key];

										if (!string.IsNullOrEmpty(pChoiceValue))
										{
											Dictionary<string, string> choices = JsonConvert.DeserializeObject<Dictionary<string, string>>(pChoiceValue);
											if (choices != null)
											{
												KeyValuePair<string, string> choice = choices.Where(x => x.Value == pValue).FirstOrDefault();
												pValue = choice.Key;
											}
										}
									}
									else
									{
										// Other fields are re-read as typed values by category,
										// and any value that fails to parse becomes 0. A field
										// that is in no list and is not Notes keeps the text from
										// GetField.
										DateTime dateValue = DateTime.Now;
										if (MSProjectFields.CostFieldList.Contains(f.Value))
										{
											object cField = OfficeUtilityFunction.GetTaskCostFieldObject(f.Value, t);
											if (cField != null)
											{
												decimal dec;
												if (!decimal.TryParse(string.Format("{0}", cField), out dec))
												{
													dec = 0;
												}

												pValue = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
											}
											else
											{
												pValue = string.Empty;
											}

										}
										else if (MSProjectFields.DurationFieldList.Contains(f.Value))
										{
											object dField = OfficeUtilityFunction.GetTaskDurationFieldObject(f.Value, t);
											if (dField != null)
											{
												decimal dec;
												if (!decimal.TryParse(string.Format("{0}", dField), out dec))
												{
													dec = 0;
												}

												if (dec != 0)
												{
													// Duration minutes become days through hours: 2400 /
													// 60 = 40 hours, and 40 / 8 hours per day = 5 days.
													dec = dec / 60;
													decimal daysDec = dec / hpd;
													pValue = daysDec.ToString(System.Globalization.CultureInfo.InvariantCulture);
												}
												else
												{
													pValue = string.Format("{0}", dec);
												}

											}
											else
											{
												pValue = string.Empty;
											}
										}
										else if (MSProjectFields.NumberFieldList.Contains(f.Value))
										{
											object nField = OfficeUtilityFunction.GetTaskNumberFieldObject(f.Value, t);
											if (nField != null)
											{
												decimal dec;
												if (!decimal.TryParse(string.Format("{0}", nField), out dec))
												{
													dec = 0;
												}

												pValue = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
											}
											else
											{
												pValue = string.Empty;
											}
										}
										else if (MSProjectFields.WorkFieldList.Contains(f.Value))
										{
											object wField = OfficeUtilityFunction.GetTaskWorkFieldObject(f.Value, t);
											if (wField != null)
											{
												decimal dec;
												if (!decimal.TryParse(string.Format("{0}", wField), out dec))
												{
													dec = 0;
												}

												if (dec != 0)
												{
													// Work minutes become hours, so 480 gives 8. Zero is
													// sent as its plain string.
													dec = dec / 60;
													pValue = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
												}
												else
												{
													pValue = string.Format("{0}", dec);
												}
											}
											else
											{
												pValue = string.Empty;
											}
										}
										else if (MSProjectFields.DateFieldList.Contains(f.Value))
										{
											object dField = OfficeUtilityFunction.GetTaskDateFieldObject(f.Value, t);
											// A date that cannot be parsed keeps its GetField
											// text. When setTimes is on, names containing "Start"
											// or "Date" take the default start hour, and names
											// containing "Finish" take the default finish hour.
											if (dField != null && DateTime.TryParse(dField.ToString(), out dateValue))
											{
												if (f.Value.Contains("Start") || f.Value.Contains("Date"))
												{
													if (setTimes)
													{
														dateValue = dateValue.Date.AddHours(defaultStartTime.Hour);
													}
												}
												else if (f.Value.Contains("Finish"))
												{
													if (setTimes)
													{
														dateValue = dateValue.Date.AddHours(defaultFinishTime.Hour);
													}

													// A milestone's Finish takes the start hour instead,
													// so its start and finish land at the same time of
													// day.
													if (t.Milestone != null && f.Value == "Finish")
													{
														if (t.Milestone.ToString().ToLower() == "true")
														{
															if (setTimes)
															{
																dateValue = dateValue.Date.AddHours(defaultStartTime.Hour);
															}
														}
													}
												}

												// Dates go out as month/day/year with a 24-hour
												// time, formatted with the invariant culture so the
												// result does not depend on the machine's locale.
												pValue = dateValue.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
											}
										}
										else if (f.Value == "Notes")
										{
											pValue = t.Notes != null ? t.Notes : string.Empty;
										}
									}
									mappedRes.Add(f.Key, pValue);
								}
								else
								{
									mappedRes.Add(f.Key, string.Empty);
								}
							}
						}
					}
				}

				if (!string.Equals(calendarDefault, "true", StringComparison.OrdinalIgnoreCase))
				{
					if (t.Calendar != null && !string.IsNullOrEmpty(t.Calendar))
					{
						// Only calendar names ending in "(id)" are carried over, and the id must
						// be a GUID or "RenriVio", which maps to "General". Any other calendar
						// name is not sent.
						Match match = Regex.Match(t.Calendar, @"\(([^)]+)\)$");

						if (match.Success)
						{
							if (Guid.TryParse(match.Groups[1].Value, out _) || match.Groups[1].Value == "RenriVio")
							{
								var calendarId = match.Groups[1].Value == "RenriVio" ? "General" : match.Groups[1].Value;
								if (!string.IsNullOrEmpty(calendarId))
								{

									// This key is written with the indexer, so it replaces any
									// mapped field that already uses the key CalendarId.
									mappedRes["CalendarId"] = calendarId;

								}
							}
						}
					}
				}

				// Task Specific Features
				try
				{
					// Set Constraints
					string constraint = string.Empty;
					// A constraint type outside the eight handled leaves the string empty, and no
					// constraint keys are written. An exception anywhere in this block is ignored
					// and the task is still added.
					PjConstraint constraintType = (PjConstraint)t.ConstraintType;
					switch (constraintType)
					{
						case PjConstraint.pjASAP:
							constraint = "assoonaspossible";
							break;
						case PjConstraint.pjALAP:
							constraint = "aslateaspossible";
							break;
						case PjConstraint.pjMSO:
							constraint = "muststarton";
							break;
						case PjConstraint.pjMFO:
							constraint = "mustfinishon";
							break;
						case PjConstraint.pjSNET:
							constraint = "startnoearlierthan";
							break;
						case PjConstraint.pjSNLT:
							constraint = "startnolaterthan";
							break;
						case PjConstraint.pjFNET:
							constraint = "finishnoearlierthan";
							break;
						case PjConstraint.pjFNLT:
							constraint = "finishnolaterthan";
							break;
					}

					if (!string.IsNullOrEmpty(constraint))
					{
						mappedRes["constraintType"] = constraint;

						// Is it a date required constraint
						if (constraintType != PjConstraint.pjASAP && constraintType != PjConstraint.pjALAP)
						{
							// Date constraints send their constraint date. When setTimes is on,
							// finish-type constraints (must finish on, finish no earlier than,
							// finish no later than) take the default finish hour, and the others
							// take the start hour.
							object dField = OfficeUtilityFunction.GetTaskDateFieldObject("ConstraintDate", t);
							DateTime dateValue;
							if (dField != null && DateTime.TryParse(dField.ToString(), out dateValue))
							{
								if (setTimes)
								{
									dateValue = dateValue.Date.AddHours((constraintType == PjConstraint.pjMFO || constraintType == PjConstraint.pjFNET || constraintType == PjConstraint.pjFNLT) ? defaultFinishTime.Hour : defaultStartTime.Hour);
								}

								mappedRes["constraintDate"] = dateValue.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
							}
						}
						else
						{
							// As soon as possible and as late as possible send an explicit null
							// date.
							mappedRes["constraintDate"] = null;
						}
					}
				}
				catch (Exception)
				{

				}

				// Empty when no earlier task in the list claimed this task as an outline child.
				string taskUIDParent = projTaskUIDParentDict.ContainsKey(mppTaskUID.ToLower()) ? projTaskUIDParentDict[mppTaskUID.ToLower()] : "";

				// Each task object carries the plan id in Id, its own lower-cased GUID and its
				// parent's, Project's row ID, the assignments keyed by Text30, and the mapped
				// field values.
				dynamic task = new Newtonsoft.Json.Linq.JObject();
				task.Id = planID;
				task.Name = taskName;
				task.TaskUID = mppTaskUID.ToLower();
				task.TaskParentUID = taskUIDParent;
				task.TaskIndex = taskIndex;
				task.TaskAssignedResources = Newtonsoft.Json.Linq.JToken.FromObject(taskAssignments);
				task.TaskFields = Newtonsoft.Json.Linq.JToken.FromObject(mappedRes);
				tasks.Add(task);

				if (frm != null)
				{
					// The bar grows by 5 for each processed task and is redrawn right away.
					frm.progressBar1.Value = frm.progressBar1.Value + 5;
					frm.progressBar1.Refresh();
					frm.progressBar1.Show();
				}
			}

			// The project summary task runs through the same field mapping as each task, but it
			// gets no calendar, constraint or milestone handling.
			Task summaryTask = _App.ActiveProject.ProjectSummaryTask;
			Dictionary<string, dynamic> planSummaryFields = new Dictionary<string, dynamic>();
			if (fieldsMapped != null)
			{
				foreach (var f in fieldsMapped)
				{
					if (!planSummaryFields.ContainsKey(f.Key))
					{

						string fieldName = f.Value;
						if (MSProjectFields.FieldsNeedingSpaces.Contains(f.Value))
						{
							fieldName = AddSpacesToFieldName(fieldName);
						}

						Microsoft.Office.Interop.MSProject.PjField pjPlanField = _App.FieldNameToFieldConstant(fieldName, Microsoft.Office.Interop.MSProject.PjFieldType.pjTask);

						if (pjPlanField != PjField.pjTaskDurationText)
						{
							string pValue = summaryTask.GetField(pjPlanField);

							if (pValue != null && !string.IsNullOrEmpty(pValue) && pValue != "NA")
							{
								if (mappedRenriVioTaskChoicesDict.ContainsKey(f.Key))
								{
									string pChoiceValue = mappedRenriVioTaskChoicesDict[f.Key];

									if (!string.IsNullOrEmpty(pChoiceValue))
									{
										Dictionary<string, string> choices = JsonConvert.DeserializeObject<Dictionary<string, string>>(pChoiceValue);
										if (choices != null)
										{
											KeyValuePair<string, string> choice = choices.Where(x => x.Value == pValue).FirstOrDefault();
											pValue = choice.Key;
										}
									}
								}
								else
								{
									DateTime dateValue = DateTime.Now;
									if (MSProjectFields.CostFieldList.Contains(f.Value))
									{
										object cField = OfficeUtilityFunction.GetTaskCostFieldObject(f.Value, summaryTask);
										if (cField != null)
										{
											decimal dec;
											if (!decimal.TryParse(string.Format("{0}", cField), out dec))
											{
												dec = 0;
											}

											pValue = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
										}
										else
										{
											pValue = string.Empty;
										}
									}
									else if (MSProjectFields.DurationFieldList.Contains(f.Value))
									{
										object dField = OfficeUtilityFunction.GetTaskDurationFieldObject(f.Value, summaryTask);
										if (dField != null)
										{
											decimal dec;
											if (!decimal.TryParse(string.Format("{0}", dField), out dec))
											{
												dec = 0;
											}

											if (dec != 0)
											{
												dec = dec / 60;
												// Summary durations stop at hours, without the
												// division by hours per day, so 2400 minutes is sent
												// as 40.
												pValue = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
											}
											else
											{
												pValue = string.Format("{0}", dec);
											}

										}
										else
										{
											pValue = string.Empty;
										}
									}
									else if (MSProjectFields.NumberFieldList.Contains(f.Value))
									{
										object nField = OfficeUtilityFunction.GetTaskNumberFieldObject(f.Value, summaryTask);
										if (nField != null)
										{
											decimal dec;
											if (!decimal.TryParse(string.Format("{0}", nField), out dec))
											{
												dec = 0;
											}

											pValue = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
										}
										else
										{
											pValue = string.Empty;
										}
									}
									else if (MSProjectFields.WorkFieldList.Contains(f.Value))
									{
										object wField = OfficeUtilityFunction.GetTaskWorkFieldObject(f.Value, summaryTask);
										if (wField != null)
										{
											decimal dec;
											if (!decimal.TryParse(string.Format("{0}", wField), out dec))
											{
												dec = 0;
											}

											if (dec != 0)
											{
												dec = dec / 60;
												pValue = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
											}
											else
											{
												pValue = string.Format("{0}", dec);
											}
										}
										else
										{
											pValue = string.Empty;
										}
									}
									else if (MSProjectFields.DateFieldList.Contains(f.Value))
									{
										object dField = OfficeUtilityFunction.GetTaskDateFieldObject(f.Value, summaryTask);
										if (dField != null && DateTime.TryParse(dField.ToString(), out dateValue))
										{
											if (f.Value.Contains("Start") || f.Value.Contains("Date"))
											{
												if (setTimes)
												{
													dateValue = dateValue.Date.AddHours(defaultStartTime.Hour);
												}
											}
											else if (f.Value.Contains("Finish"))
											{
												if (setTimes)
												{
													dateValue = dateValue.Date.AddHours(defaultFinishTime.Hour);
												}
											}

											pValue = dateValue.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
										}
									}
									else if (f.Value == "Notes")
									{
										pValue = summaryTask.Notes != null ? summaryTask.Notes : string.Empty;
									}
								}
								// Keys already present are not added again, so each mapping key
								// appears once in the summary values.
								planSummaryFields.Add(f.Key, pValue);
							}
							else
							{
								planSummaryFields.Add(f.Key, string.Empty);
							}
						}
					}
				}
			}


			List<string> mappedPlanFields = new List<string>();

			// TaskDependencies is keyed by predecessor GUID and PlanSummaryFields by mapping key.
			// MPPTaskGUIDS lists one entry for each occurrence in tasksList, so a task listed
			// twice appears twice.
			payload.Tasks = tasks;
			payload.TaskDependencies = Newtonsoft.Json.Linq.JToken.FromObject(mppTaskSuccessorsDict);
			payload.PlanSummaryFields = Newtonsoft.Json.Linq.JToken.FromObject(planSummaryFields);
			payload.MPPTaskGUIDS = explicitlySelectedTaskUIDs;
			payload.DeleteExistingTasks = deleteExistingTasks;
			payload.MappedFields = mappedPlanFields;
			payload.IntegrationVersion = 0;
			return payload;
		}

		#endregion
	}
}
