/*
 * Drives a trainer over a line-based text protocol on port 25000 as a state machine that sends one
 * command at a time. Each DoRoutine call sends at most one step and sets waitResponse and pacType;
 * DataReceive clears the wait on "ok" or a version reply and advances subState. While Connecting,
 * subState walks a setup sequence ending in load-mode selection. It then switches to Connected,
 * which keeps sending the target slope or power. StartCommand and the training methods only change
 * fields the routine reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using alroVel.Device.Command;
using alroVel.User;
using alroVel.User.Bike;
using MethodBase = System.Reflection.MethodBase;

namespace alroVel.Device.IP.Cyclus2
{
	public class dravivioDeviceCyclus2 : dravivioDeviceIP, dravivioIDeviceRemoteControl, dravivioIDeviceTrainingController
	{
		private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		public event RemoteControlAction OnRemoteControlAction
		{
			add
			{
				this._onRemoteControlAction += value;
			}

			remove
			{
				this._onRemoteControlAction -= value;
			}
		}

		protected dravivioWeakEvent<RemoteControlAction> _onRemoteControlAction;

		private const int CYCLUS2_PORT = 25000;
		/// <summary>
		/// Compared part by part with the dot-separated version reply; firmware counts as old on a
		/// different part count, a non-numeric part, or a lower value at the first differing part.
		/// </summary>
		public const string MINIMUM_FIRMWARE = "4.2.4262.17043";

		private dravivioCyclus2RealSet realset = new dravivioCyclus2RealSet();

		/// <summary>
		/// Setup state kept apart from ConnectionStatus: Connecting while subState walks the setup
		/// commands, Connected after step 10 or when the version check finds old firmware.
		/// </summary>
		private dravivioDeviceConnectionStatus internalStatus = dravivioDeviceConnectionStatus.Disconnected;
		private DateTime waitResponseStart = DateTime.MinValue;
		private dravivioUser lastUser = null;
		private dravivioBike lastBike = null;
		private int subState = 0;
		/// <summary>
		/// Kind of the last command: 0 plain, 1 user, 2 rings, 3 cassette, 4 cycle, 5 version;
		/// DataReceive uses it to decide what an "ok" does.
		/// </summary>
		private int pacType = 0;
		private bool waitResponse = false;
		private bool oldFirmware = false;
		private string firwareVersion;
		private double devDistNow;
		protected dravivioDeviceTrainerControlMode resistanceMode;

		public dravivioDeviceCyclus2(dravivioDeviceInfoCyclus2 devInfo)
			: base(devInfo)
		{

		}

		bool paused = false;
		/// <summary>
		/// Marks a pause change not yet sent; the Connected loop sends ctrl=2 when paused or ctrl=1
		/// when running, then clears it.
		/// </summary>
		bool setPause = false;

		private void Pause()
		{
			if (paused)
			{
				//Already paused
				return;
			}
			setPause = true;
			paused = true;
			// Dropping the pending wait and zeroing its start lets the next DoRoutine call send
			// without waiting for a reply or the 250 ms gap.
			waitResponse = false;
			waitResponseStart = DateTime.MinValue;
		}

		private void Resume()
		{
			if (!paused)
			{
				//Alread resumed
				return;
			}

			setPause = true;
			paused = false;

			waitResponse = false;
			waitResponseStart = DateTime.MinValue;
		}

		public string TrainingDisplayText { get; set; }

		private bool trainingRunning = true;
		public string ResistanceText { get; set; }

		/// <summary>
		/// Set bike data in Cyclus 2.
		/// </summary>
		private void SendCycleSet()
		{
			if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
			{
				// When not connected it returns without advancing subState, so the step is retried
				// on a later call.
				return;
			}
			if (lastBike == null)
			{
				// Without a bike there is nothing to send, so the step is skipped by advancing
				// subState without waiting for a reply.
				subState++;
				return;
			}

			List<int> rears = new List<int>();
			foreach (var gear in lastBike.Gears)
			{
				if (!rears.Contains(gear.RearCount))
				{
					rears.Add(gear.RearCount);
				}
			}

			List<int> fronts = new List<int>();
			foreach (var gear in lastBike.Gears)
			{
				if (!fronts.Contains(gear.FrontCount))
				{
					fronts.Add(gear.FrontCount);
				}
			}
			// After reversal the last element used below is the first distinct count found in
			// Gears; an empty gear list falls back to 44 and 12.
			fronts.Reverse();
			rears.Reverse();

			if (fronts.Count == 0)
			{
				fronts.Add(44);
			}
			if (rears.Count == 0)
			{
				rears.Add(12);
			}

			waitResponse = true;
			waitResponseStart = DateTime.Now;
			pacType = 4;

			// Fields are perimeter (three decimals), real crank (four), weight rounded, real front
			// and rear counts, then the bike's first front and rear count; e.g. perimeter 2.1,
			// crank 0.1725, weight 8.4, real 53/12 and first gear 50/11 give
			// cycle1=0,2.100,0.1725,8,53,12,50,11.
			WriteData(string.Format(CultureInfo.InvariantCulture, "cycle1=0,{0:0.000},{4:0.0000},{1:0},{5},{6},{2},{3} " + Environment.NewLine, lastBike.Perimeter, lastBike.Weight, fronts[fronts.Count - 1], rears[rears.Count - 1], realset.Crank, realset.FrontCount, realset.RearCount));
		}

		/// <summary>
		/// Set user data in Cyclus 2.
		/// </summary>
		private void SendUserData()
		{
			if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
			{
				return;
			}

			if (lastUser == null)
			{
				subState++;
				return;
			}

			waitResponse = true;
			waitResponseStart = DateTime.Now;
			pacType = 1;
			// The birth date goes out as day.month.year, e.g. 3 February 1990 becomes 03.02.1990;
			// the trailing constant fields are sent as written.
			WriteData(string.Format(CultureInfo.InvariantCulture, "user1=0,{0},{1},{2:dd.MM.yyyy},1,{3},1.805,0.44,0.715 " + Environment.NewLine, lastUser.FirstName, lastUser.LastName, lastUser.BirthDate, lastUser.Weight));
		}

		private void SendData(string data)
		{
			// pacType 0 makes an "ok" simply advance subState; when not connected nothing is sent
			// and the wait state is left as it was.
			if (ConnectionStatus == dravivioDeviceConnectionStatus.Connected)
			{
				pacType = 0;
				waitResponse = true;
				waitResponseStart = DateTime.Now;
				WriteData(data + Environment.NewLine);
			}
		}

		/// <summary>
		/// Set bike rings in Cyclus 2.
		/// </summary>
		private void SendBikeRings()
		{
			if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
			{
				return;
			}

			if (lastBike == null)
			{
				subState++;
				return;
			}
			List<int> fronts = new List<int>();
			foreach (var gear in lastBike.Gears)
			{
				if (!fronts.Contains(gear.FrontCount))
				{
					fronts.Add(gear.FrontCount);
				}
			}

			// Distinct front counts in gear order, joined by commas; e.g. gears 50/11, 50/12,
			// 34/11 give rings=50,34.
			string data = "";
			foreach (var count in fronts)
			{
				data += count.ToString() + ",";
			}
			data = data.TrimEnd(',');

			waitResponse = true;
			waitResponseStart = DateTime.Now;
			pacType = 2;
			WriteData("rings=" + data + " " + Environment.NewLine);
		}

		/// <summary>
		/// Set bike cassette in Cyclus 2.
		/// </summary>
		private void SendBikeCassette()
		{
			if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
			{
				return;
			}

			if (lastBike == null)
			{
				subState++;
				return;
			}
			List<int> rears = new List<int>();
			foreach (var gear in lastBike.Gears)
			{
				if (!rears.Contains(gear.RearCount))
				{
					rears.Add(gear.RearCount);
				}
			}
			// Rear counts go out in reverse order of first appearance; the same gears 50/11,
			// 50/12, 34/11 give cassette=12,11.
			rears.Reverse();

			string data = "";
			foreach (var count in rears)
			{
				data += count.ToString() + ",";
			}
			data = data.TrimEnd(',');

			waitResponse = true;
			waitResponseStart = DateTime.Now;
			pacType = 3;
			WriteData("cassette=" + data + " " + Environment.NewLine);
		}

		/// <summary>
		/// Get firmware version.
		/// </summary>
		private void SendVersionRequest()
		{
			if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
			{
				return;
			}
			pacType = 5;
			waitResponse = true;
			waitResponseStart = DateTime.Now;
			WriteData("vers? " + Environment.NewLine);
		}

		/// <summary>
		/// Targets set by StartCommand. Power is sent as stored, slope is kept as a fraction, and
		/// lastSlopeSet is the ramped slope actually sent.
		/// </summary>
		private int resistancePower = 100;
		private float resistanceSlope = 0;
		private float lastSlopeSet = 0;

		/// <summary>
		/// Apply device info and user/bike settings.
		/// When the bike changes, its gear table is rebuilt from every front and rear count combination.
		/// </summary>
		private void CheckSettings()
		{
			if (settings == null)
				return;

			// The cast assumes DeviceInfo is a dravivioDeviceInfoCyclus2; assigning equal values
			// leaves NeedConfigure unchanged because the setters ignore them.
			dravivioDeviceInfoCyclus2 selfinfo = (dravivioDeviceInfoCyclus2)DeviceInfo;
			realset.Crank = selfinfo.Crank;
			realset.FrontCount = selfinfo.RealFrontCount;
			realset.RearCount = selfinfo.RealRearCount;

			var ds = settings as dravivioDeviceUserDefinedEnvironment;
			if (ds == null)
				return;

			if (lastUser != ds.User)
			{
				lastUser = ds.User;
			}

			if (lastBike != ds.Bike)
			{
				lastBike = ds.Bike;
				if (lastBike == null)
					return;

				List<int> rears = new List<int>();
				foreach (var gear in lastBike.Gears)
				{
					if (!rears.Contains(gear.RearCount))
					{
						rears.Add(gear.RearCount);
					}
				}

				List<int> fronts = new List<int>();
				foreach (var gear in lastBike.Gears)
				{
					if (!fronts.Contains(gear.FrontCount))
					{
						fronts.Add(gear.FrontCount);
					}
				}

				int[] resolution_rears = rears.ToArray();
				int[] resolution_fronts = fronts.ToArray();

				// The bike's own list is replaced, so DataReceive's gear matching sees every
				// combination; e.g. fronts 50,34 and rears 11,12 give 50/11, 50/12, 34/11, 34/12.
				lastBike.Gears.Clear();
				foreach (var front in resolution_fronts)
				{
					foreach (var rear in resolution_rears)
					{
						lastBike.Gears.Add(new dravivioGear(front, rear));
					}
				}

				if (resolution_fronts.Length > 0 && resolution_rears.Length > 0)
					lastBike.Gears.SelectedGear = lastBike.Gears[0];

			}
		}

		/// <summary>
		/// Disconnect from device
		/// </summary>
		protected override void CloseConnectionWithDevice()
		{
			// ctrl=0 goes out only after setup has finished, followed by a 100 ms pause before
			// returning.
			if (internalStatus == dravivioDeviceConnectionStatus.Connected)
			{
				SendData("ctrl=0 ");
				Thread.Sleep(100);
			}
		}

		private DateTime lastSlopeChange = DateTime.MinValue;

		/// <summary>
		/// Determine state operation of communication by checking internal status and subState.
		/// </summary>
		protected override void DoRoutine()
		{
			CheckSettings();

			//Wait response timeout
			if (waitResponse)
			{
				// While a reply is pending nothing is sent. After more than 1 s, or if the clock
				// went backwards, the wait is dropped; since subState did not move, the same step
				// is sent again on a later call.
				var time = DateTime.Now.Subtract(waitResponseStart);
				if (time.TotalSeconds > 1 || time.TotalSeconds < 0)
				{
					waitResponse = false;
				}
				return;
			}
			else // Send next pac. 250 ms delay
			{
				// At least 250 ms must separate sends; e.g. a step sent at t and acknowledged at
				// t+100 ms is followed on the first call after t+250 ms.
				var time = DateTime.Now.Subtract(waitResponseStart);
				if (time.TotalMilliseconds < 250 && time.TotalMilliseconds >= 0)
					return;
				lock (this)
				{
					switch (internalStatus)
					{
						case dravivioDeviceConnectionStatus.Connecting:
							// Each step sends one command and its reply advances subState; step 1
							// is advanced by the version reply rather than by its "ok".
							switch (subState)
							{
								case 0:
									SendData("slave=6 ");
									break;

								case 1: // Request firmware version 4/18/2020
									SendVersionRequest();
									break;

								case 2:
									SendData("ctrl=0 "); //Reset
									break;

								case 3:
									SendData("data=5 ");
									break;

								case 4:
									SendCycleSet();
									break;

								case 5:
									SendData(string.Format("text={0} ", TrainingDisplayText));
									break;

								case 6:
									SendUserData();
									break;

								case 7:
									SendBikeRings();
									break;

								case 8:
									SendBikeCassette();
									break;

								case 9:
									// Load mode 6 is used for slope control and 5 otherwise, both
									// starting at zero before the Connected loop sends real
									// values.
									if (resistanceMode == dravivioDeviceTrainerControlMode.SlopeControl)
										SendData("load=6,0 ");
									else
										SendData("load=5,0 ");
									break;

								case 10:
									internalStatus = dravivioDeviceConnectionStatus.Connected;
									subState = 0;
									break;
							}
							break;

						case dravivioDeviceConnectionStatus.Connected:
							// Old firmware or an ended training only sends the reset again on each
							// round.
							if (oldFirmware || !trainingRunning)
							{
								SendData("ctrl=0 ");
								break;
							}

							if (resistanceMode == dravivioDeviceTrainerControlMode.SlopeControl)
							{
								// Step 0 selects data mode 7 once bike and user are known, step 1
								// sends the current run or pause state, and every later call ramps
								// and sends the slope.
								switch (subState)
								{
									case 0:
										if (lastBike == null || lastUser == null)
											break;
										SendData("data=7 ");
										break;

									case 1:
										if (paused)
										{
											SendData("ctrl=2 ");
											setPause = false;
										}
										else
											SendData("ctrl=1 ");
										break;

									default:
										if (setPause)
										{
											if (paused)
											{
												SendData("ctrl=2 ");
											}
											else
											{
												SendData("ctrl=1 ");
											}
											setPause = false;
										}

										// lastSlopeSet moves 0.01 toward the target at most once
										// per 0.5 s and snaps to it when within 0.01; e.g. 0
										// toward 0.035 goes 0.01, 0.02, 0.03, 0.035 over about 2
										// s. A backward clock restarts the interval.
										var currentTime = DateTime.Now.Subtract(lastSlopeChange);
										if (currentTime.TotalSeconds < 0)
											lastSlopeChange = DateTime.Now;
										if (currentTime.TotalSeconds > 0.5)
										{
											if (resistanceSlope > lastSlopeSet + 0.01f)
												lastSlopeSet += 0.01f;
											else if (resistanceSlope < lastSlopeSet - 0.01f)
												lastSlopeSet -= 0.01f;
											else
												lastSlopeSet = resistanceSlope;

											lastSlopeChange = DateTime.Now;
										}

                                        // Sent on every call as a percent with two decimals, e.g.
                                        // 0.035 gives load=6,3.50; subState is pinned at 2 because
                                        // each "ok" increments it.
                                        SendData(string.Format(CultureInfo.InvariantCulture, "load=6,{0:0.00} ", lastSlopeSet * 100));
										subState = 2;

										break;
								}
							}
							else if (resistanceMode == dravivioDeviceTrainerControlMode.PowerControl)
							{
								switch (subState)
								{
									case 0:
										if (lastUser == null)
										break;
										SendData("data=7 ");
										break;

									case 1:
										if (paused)
										{
											SendData("ctrl=2 ");
											setPause = false;
										}
										else
											SendData("ctrl=1 ");
										break;

									default:
										if (setPause)
										{
											if (paused)
											{
												SendData("ctrl=2 ");
											}
											else
											{
												SendData("ctrl=1 ");
											}
											setPause = false;
										}

										SendData(string.Format(CultureInfo.InvariantCulture, "load=5,{0:0} ", resistancePower));
										subState = 2;
										break;
								}
							}
							break;
					}
				}
			}
		}

		protected override void SetSupportedCommands()
		{
			supportedCommands = new[]
				{
					dravivioDeviceCommandType.SetPower,
					dravivioDeviceCommandType.SetSlope,
					dravivioDeviceCommandType.GetResistanceControlType,
					dravivioDeviceCommandType.SetResistanceControlType,
					dravivioDeviceCommandType.SupportGearing
				};
		}

		public override bool StartCommand(dravivioDeviceCommand cmd)
		{
			// Commands finish at once, and SetPower and SetSlope only store targets for later
			// DoRoutine calls; a null parameter returns false without finishing the command.
			if (!base.StartCommand(cmd))
			{
				return false;
			}

			switch (cmd.CommandType)
			{
				case dravivioDeviceCommandType.SupportGearing:
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
					break;

				case dravivioDeviceCommandType.SetPower:
					if (cmd.Parameter == null)
						return false;

					if (resistancePower != (int)cmd.Parameter)
					{
						resistancePower = (int)cmd.Parameter;						
					}

					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
					break;

				case dravivioDeviceCommandType.SetSlope:
					if (cmd.Parameter == null)
						return false;

					// The parameter is a percent kept as a fraction, e.g. 5 becomes 0.05 and is
					// later sent as load=6,5.00 once the ramp reaches it.
					resistanceSlope = (float)cmd.Parameter / 100f;
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
					break;

				case dravivioDeviceCommandType.GetResistanceControlType:
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, resistanceMode));
					break;

				case dravivioDeviceCommandType.SetResistanceControlType:
					if (cmd.Parameter == null)
						return false;

					// A mode change resets the device and restarts setup so that step 9 selects
					// the new load mode; an unchanged mode does nothing.
					if (resistanceMode != (dravivioDeviceTrainerControlMode)cmd.Parameter)
					{
						waitResponse = false;
						resistanceMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
						waitResponseStart = DateTime.MinValue;
						SendData("ctrl=0 ");
						internalStatus = dravivioDeviceConnectionStatus.Connecting;
						subState = 0;
					}
					
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
					break;
			}

		    return true;
		}

		/// <summary>
		/// Parsing received data.
		/// </summary>
		protected override void DataReceive(string data)
		{
			lock (this)
			{
				data = data.ToLower();
				if (data.Contains("key"))
				{
					string sub = data.Substring(data.IndexOf("key"));

					int key = 0;
					// The two characters at offsets 8 and 9 after "key" are read as the key code;
					// text that does not parse is ignored.
					if (int.TryParse(sub.Substring(8, 2), out key))
					{
						switch (key)
						{
							case 27:
							case 35:
							case 36:
								break;

							case 33:
							case 38:
								CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Left);
								break;

							case 34:
							case 40:
								CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Right);
								break;

							case 39:
								CallEvent(_onRemoteControlAction, this, RemoteControlActionType.RightLong);
								break;

							case 37:
								CallEvent(_onRemoteControlAction, this, RemoteControlActionType.LeftLong);
								break;

							case 13:
								CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Middle);
								break;

							default:
								break;
						}
					}
				}

				// Only the first line is parsed further; the key check above already ran on the
				// whole chunk.
				if (data.Contains("\r"))
				{
					data = data.Substring(0, data.IndexOf("\r"));
				}
				//Cyclus 2 IO data
				if (data.Contains("data"))
				{
					try
					{
						string[] splitData = data.Split(',');
						// Lines without exactly 15 comma fields are dropped; fields 2, 5, 6, 7,
						// 10, 13 and 14 give distance, cadence, heart rate, speed, power and the
						// front and rear counts.
						if (splitData.Length != 15)
						{
							return;
						}

						int rear = int.Parse(splitData[14]);
						int front = int.Parse(splitData[13]);
						devDistNow = double.Parse(splitData[2], CultureInfo.InvariantCulture);

						RecordValue(dravivioAttribute.Cadence, float.Parse(splitData[5], CultureInfo.InvariantCulture), ReaderSource.Cyclus2);
						RecordValue(dravivioAttribute.HeartRate, float.Parse(splitData[6], CultureInfo.InvariantCulture), ReaderSource.Cyclus2);
						RecordValue(dravivioAttribute.Speed, float.Parse(splitData[7], CultureInfo.InvariantCulture) / 3.6f, ReaderSource.Cyclus2);
						RecordValue(dravivioAttribute.Power, float.Parse(splitData[10], CultureInfo.InvariantCulture), ReaderSource.Cyclus2);

						if (lastBike != null)
						{
							// Selects the gear that matches the reported counts; with the table
							// rebuilt by CheckSettings, every combination of known counts has an
							// entry.
							foreach (var gear in lastBike.Gears)
							{
								if (gear.FrontCount == front && gear.RearCount == rear)
								{
									lastBike.Gears.SelectedGear = gear;
									break;
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Values recorded before a malformed field stay recorded; the rest of the
						// line is skipped and the error is logged.
						log.Error("Cyclus2 parsing data error", ex);
					}
				}
				else if(data.Contains("vers:"))
				{
					waitResponse = false;
					string[] splitData = data.Split('.');
					splitData[0] = splitData[0].Substring(splitData[0].IndexOf("version") + 7).Trim();
					string[] splitReference = MINIMUM_FIRMWARE.Split('.');

					firwareVersion = "";

					foreach (var str in splitData)
					{
						firwareVersion += str + ".";
					}

					firwareVersion = firwareVersion.Substring(0, firwareVersion.Length - 1);
					// A different number of parts counts as old firmware, so setup is abandoned
					// and the state goes straight to Connected, where only resets are sent.
					if (splitData.Length != splitReference.Length)
					{
						oldFirmware = true;
						internalStatus = dravivioDeviceConnectionStatus.Connected;
						subState = 0;
						return;
					}
					else
					{
						// e.g. reply 4.2.4300.1 against 4.2.4262.17043: 4 and 2 are equal and 4300
						// is greater, so the loop stops and setup continues; 4.1.9999.0 stops at 1
						// < 2 and is old.
						for(int i = 0; i < splitReference.Length; i++)
						{
							int dataSplitValue = 0;
							int referenceSplitValue = 0;

							if(!int.TryParse(splitData[i], out dataSplitValue))
							{
								oldFirmware = true;
								internalStatus = dravivioDeviceConnectionStatus.Connected;
								subState = 0;
								return;
							}

							if(!int.TryParse(splitReference[i], out referenceSplitValue))
							{
								oldFirmware = true;
								internalStatus = dravivioDeviceConnectionStatus.Connected;
								subState = 0;
								return;
							}

							if(dataSplitValue < referenceSplitValue)
							{
								oldFirmware = true;
								internalStatus = dravivioDeviceConnectionStatus.Connected;
								subState = 0;
								return;
							}
							else if(dataSplitValue > referenceSplitValue)
							{
								break;
							}
						}
					}
					subState++;
					return;
					
				}
				else if (data.Contains("ok"))
				{
					if (!waitResponse)
						return;
					waitResponse = false;

					switch (internalStatus)
					{
						case dravivioDeviceConnectionStatus.Connecting:
							switch (pacType)
							{
								case 4:
									realset.SetAsConfigurated();
									subState++;
									break;
								// The version request's "ok" only clears the wait; the version
								// reply advances the step.
								case 5:
									return;
								default:
									subState++;
									break;
							}
							break;

						case dravivioDeviceConnectionStatus.Connected:
							switch (pacType)
							{
								case 4:
									realset.SetAsConfigurated();
									break;
							}
							// In the Connected loop each "ok" moves subState from 0 to 1 to 2,
							// after which the slope and power branches keep setting it back to 2.
							subState++;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Start the connection handshake.
		/// </summary>
		protected override void DeviceConnected()
		{
			this.internalStatus = dravivioDeviceConnectionStatus.Connecting;
			// Clearing the wait lets the next DoRoutine call send step 0 right away.
			waitResponse = false;
			waitResponseStart = DateTime.MinValue;
			subState = 0;
		}

		protected override void DeviceDisconnected()
		{
			this.internalStatus = dravivioDeviceConnectionStatus.Disconnected;
		}

		protected override int GetPort()
		{
			return CYCLUS2_PORT;
		}

		/// <summary>
		/// Before start training, reset.
		/// </summary>
		public void StartTraining()
		{
			// Restarts setup from step 0 after a reset, clears any pause and lets the Connected
			// loop send loads again.
			waitResponse = false;
			waitResponseStart = DateTime.MinValue;
			SendData("ctrl=0 ");
			internalStatus = dravivioDeviceConnectionStatus.Connecting;
			subState = 0;
			paused = false;
			subState = 0;
			trainingRunning = true;
		}

		/// <summary>
		/// Set pause.
		/// </summary>
		public void PauseTraining()
		{
			Pause();
		}

		/// <summary>
		/// Unset pause.
		/// </summary>
		public void ResumeTraining()
		{
			Resume();
		}

		/// <summary>
		/// Finish training.
		/// </summary>
		public void EndTraining()
		{
			subState = 0;
			trainingRunning = false;
		}

		public float Distance
		{
			get { return (float) this.devDistNow; }
		}

		public bool ControlTrainingDistance
		{
			get
			{
				return true;
			}
		}

		public float Speed
		{
			get
			{
				// Returns the recorded speed, already divided by 3.6, or 0 when there is no valid
				// reading.
				var value = GetCurrectValueByAttribute(dravivioAttribute.Speed);
				if (value != null && value.IsValid)
					return (float) value.Value;
				return 0;
			}
		}

		public bool ControlTrainingSpeed
		{
			get { return true; }
		}
	}	
}
