/*
 * Parses the text returned by the controller's IOMAP command into two maps, one for digital and
 * one for analogue IO. Parse walks the lines, uses section headers to decide direction and digital
 * or analogue, and turns each matching entry line into a typed Bank subclass that carries its
 * hardware details. IOSPACE_MAP.Populate then cuts the banks into non-overlapping segments at
 * every bank boundary. From those segments it builds per-direction and per-hardware lists in which
 * equivalent banks appear once. The Execute overloads send the command through the inherited queue
 * call and hand the reply to Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
	public class IOSPACE : Command
	{
		/// <summary>
		/// Both out maps start null, and each is created only once its kind of section header has
		/// been seen. A map with no entries is still created, because any header creates its list.
		/// </summary>
		public static bool Parse (string       sIOMAPResult,
		                          out IOSPACE_MAP digitalIOMap,
		                          out IOSPACE_MAP analogueIOMap)
		{
			// Splitting on both CR and LF with empty entries removed lets CRLF and LF replies
			// produce the same line list.
			string[] lines = sIOMAPResult.Split (new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			digitalIOMap = null;
			analogueIOMap = null;
			List<IOSPACE.Bank> digital_inputList = null;
			List<IOSPACE.Bank> digital_outputList = null;
			List<IOSPACE.Bank> analogue_inputList = null;
			List<IOSPACE.Bank> analogue_outputList = null;
			// This starting state, together with the test in the default branch, makes any entry
			// line that comes before the first header be ignored instead of being added to a list
			// that does not exist yet.
			IOSPACE.Direction direction = IOSPACE.Direction.Input;
			bool isDigital = true;
			foreach (string line in lines)
			{
				switch (line)
				{
					case "Digital Input map :":
						direction = IOSPACE.Direction.Input;
						// Each header allocates a fresh list, so if a header appears twice only
						// the entries after its last occurrence are kept.
						digital_inputList = new List<IOSPACE.Bank> ();
						isDigital = true;
						break;
					case "Digital Output map :":
						direction = IOSPACE.Direction.Output;
						digital_outputList = new List<IOSPACE.Bank> ();
						isDigital = true;
						break;
					case "Analogue Input map :":
						direction = IOSPACE.Direction.Input;
						analogue_inputList = new List<IOSPACE.Bank> ();
						isDigital = false;
						break;
					case "Analogue Output map :":
						direction = IOSPACE.Direction.Output;
						analogue_outputList = new List<IOSPACE.Bank> ();
						isDigital = false;
						break;
					default:
						// The state is only Input, digital and without a list before any header
						// has been read. Every later header leaves a list for the current section,
						// so the Add calls below always have a target.
						if (direction != IOSPACE.Direction.Input || !isDigital || digital_inputList != null)
						{
							// The pattern is case-insensitive and not anchored, so it may match
							// anywhere in the line. The start group s is always present, and the
							// end group e is present only for a range.
							Match match = entryType.Match (line);
							if (match.Success)
							{
								GroupCollection someGroups = match.Groups;
								string type = someGroups [ "t" ].Value;

								IOSPACE.Bank bank = null;

								int start = int.Parse (someGroups [ "s" ].Value);
								// A range "8-15" gives start 8 and length 15 - 8 + 1 = 8. A single
								// point "3" gives start 3 and length 1.
								int length = someGroups [ "e" ].Success ? int.Parse (someGroups [ "e" ].Value) - start + 1 : 1;
								// The captured value is the line's own text, so this switch
								// compares it case-sensitively even though the regex ignores case.
								// A type written in other letter case matches the pattern but
								// creates no bank.
								switch (type)
								{
									case "Virtual":
										bank = new IOSPACE.VirtualBank (direction, isDigital, start, length);
										break;
									case "Unknown":
										bank = new IOSPACE.UnknownBank (direction, isDigital, start, length);
										break;
									case "Reserved":
										// Reserved entries are built here as reserved banks.
										bank = new IOSPACE.ReservedBank (direction, isDigital, start, length);
										break;
									case "Built-in Inputs":
										// The Built-in Inputs, Outputs and Bi-Directional forms
										// fix the bank's own direction. The list the bank goes
										// into is still chosen by the current section's direction.
										bank = new IOSPACE.BuiltInBank (IOSPACE.Direction.Input, isDigital, start, length);
										break;
									case "Built-in Outputs":
										bank = new IOSPACE.BuiltInBank (IOSPACE.Direction.Output, isDigital, start, length);
										break;
									case "Built-in Bi-Directional IO":
										bank = new IOSPACE.BuiltInBank (IOSPACE.Direction.BiDirectional, isDigital, start, length);
										break;
									case "Built-in":
										bank = new IOSPACE.BuiltInBank (direction, isDigital, start, length);
										break;
									case "Module":
										// The int.Parse calls here can only see digit strings, but
										// a number too large for int would throw out of Parse.
										int slot = int.Parse (someGroups [ "slot" ].Value);
										bank = new IOSPACE.ModuleBank (direction, isDigital, start, length, slot);
										break;
									case "CAN":
										int p = int.Parse (someGroups [ "p" ].Value);
										int address = int.Parse (someGroups [ "a" ].Value);
										// The firmware group f can be filled by either fw suffix
										// in the pattern. When neither suffix is present its value
										// is the empty string, and CANIOBank.Equivalent compares
										// that value too.
										bank = new IOSPACE.CANIOBank (direction,
										                              isDigital,
										                              start,
										                              length,
										                              p,
										                              address,
										                              someGroups [ "f" ].Value);
										break;
									case "CANopen":
										bank = new IOSPACE.CANopenBank (direction, isDigital, start, length);
										break;
									case "RTEX":
										int axis = int.Parse (someGroups [ "a" ].Value);
										bank = new IOSPACE.RTEXBank (direction, isDigital, start, length, axis);
										break;
									case "ECAT":
										int slot_e = int.Parse (someGroups [ "slot" ].Value);
										int address_a = int.Parse (someGroups [ "a" ].Value);
										// The last alternative for t1 in the pattern lazily
										// accepts any word text. Module names outside the listed
										// ones therefore reach the default branch and become
										// Unknown EtherCAT modules.
										switch (someGroups [ "t1" ].Value)
										{
											case "Bus Coupler":
												bank = new IOSPACE.EtherCATBank (direction,
												                                 isDigital,
												                                 start,
												                                 length,
												                                 IOSPACE.EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Bus_Coupler,
												                                 slot_e,
												                                 address_a);
												break;
											case "Servo":
												bank = new IOSPACE.EtherCATBank (direction,
												                                 isDigital,
												                                 start,
												                                 length,
												                                 IOSPACE.EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Servo,
												                                 slot_e,
												                                 address_a);
												break;
											case "Inverter":
												bank = new IOSPACE.EtherCATBank (direction,
												                                 isDigital,
												                                 start,
												                                 length,
												                                 IOSPACE.EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Inverter,
												                                 slot_e,
												                                 address_a);
												break;
											case "Output Module":
												bank = new IOSPACE.EtherCATBank (IOSPACE.Direction.Output,
												                                 isDigital,
												                                 start,
												                                 length,
												                                 IOSPACE.EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Output,
												                                 slot_e,
												                                 address_a);
												break;
											case "Bi-Directional IO":
												bank = new IOSPACE.EtherCATBank (IOSPACE.Direction.BiDirectional,
												                                 isDigital,
												                                 start,
												                                 length,
												                                 IOSPACE.EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Input_Output,
												                                 slot_e,
												                                 address_a);
												break;
											case "Slice IO":
												bank = new IOSPACE.EtherCATBank (direction,
												                                 isDigital,
												                                 start,
												                                 length,
												                                 IOSPACE.EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Slice,
												                                 slot_e,
												                                 address_a);
												break;
											case "Unknown type":
											default:
												bank = new IOSPACE.EtherCATBank (direction,
												                                 isDigital,
												                                 start,
												                                 length,
												                                 IOSPACE.EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Unknown,
												                                 slot_e,
												                                 address_a);
												break;
										} // switch (type1)
										break;
									// A line that matches only the pattern's free-text alternative
									// captures no t group, so its type is empty and it arrives
									// here with no bank created.
									default:
										//if match was found this shouldn't happen
										break;
								} //switch (type)

								// A line that matched no type creates no bank and is dropped
								// without any error.
								if (bank != null)
								{
									if (isDigital)
									{
										if (direction == IOSPACE.Direction.Input)
											digital_inputList.Add (bank);
										else
											digital_outputList.Add (bank);
									}
									else
									{
										Group gBits = someGroups [ "ab" ];
										Group gPolarity = someGroups [ "ap" ];
										// Analogue details are attached only when both the bit
										// width and the polarity were captured. The voltage is
										// optional and stays 0.0 when absent.
										if (gBits.Success && gPolarity.Success)
										{
											int bits = int.Parse (gBits.Value);
											bool bipolar = "bipolar".Equals (gPolarity.Value,
											                                 StringComparison.InvariantCultureIgnoreCase);
											double voltage = 0.0;

											Group gVoltage = someGroups [ "av" ];
											if (gVoltage.Success)
												voltage = int.Parse (gVoltage.Value);

											IOSPACE.AnalogueInfo analogueInfo = new IOSPACE.AnalogueInfo (bits,
											                                                              bipolar,
											                                                              voltage);
											bank.analogueInfo = analogueInfo;
										}
										// Analogue banks go into the input or output list
										// according to the section header, just as digital banks
										// do.
										if (direction == IOSPACE.Direction.Input)
											analogue_inputList.Add (bank);
										else
											analogue_outputList.Add (bank);
									}
								} //bank != null
							} //entryType.Match
						} //direction.Input, isDigital, digital_inputList = null
						break;
				} //switch
			} //foreach
			// Digital maps merge equivalent input and output banks into bi-directional ones, while
			// analogue maps never do.
			if (digital_inputList != null || digital_outputList != null)
			{
				digitalIOMap = new IOSPACE.IOSPACE_MAP ();
				digitalIOMap.Populate (digital_inputList, digital_outputList, true);
			}
			if (analogue_inputList != null || analogue_outputList != null)
			{
				analogueIOMap = new IOSPACE.IOSPACE_MAP ();
				analogueIOMap.Populate (analogue_inputList, analogue_outputList, false);
			}
			// Parse reports success whenever it finishes, even if no header was found. In that
			// case both maps remain null.
			return true;
		}

		/// <summary>
		/// Sends "IOMAP(n)" with the given map type. When the send fails, false is returned and
		/// both maps stay null.
		/// </summary>
		public static bool Execute (CommandQueue commandQueue,
		                            int          mapType,
		                            out IOSPACE_MAP  digitalIOMap,
		                            out IOSPACE_MAP  analogueIOMap,
		                            ICommunicationsContext context)
		{
			digitalIOMap = null;
			analogueIOMap = null;
			
			string ioString;
			if (!IOSPACE.Execute (commandQueue, "IOMAP(" + mapType + ")", out ioString, context))
				return false;
			return IOSPACE.Parse (ioString, out digitalIOMap, out analogueIOMap);
		}


		/// <summary>
		/// Sends plain "IOMAP" with no map type and parses the reply the same way as the overload
		/// above.
		/// </summary>
		public static bool Execute (CommandQueue commandQueue,
		                            out IOSPACE_MAP digitalIOMap,
		                            out IOSPACE_MAP analogueIOMap,
		                            ICommunicationsContext context)
		{
			digitalIOMap = null;
			analogueIOMap = null;
			
			string ioString;
			if (!IOSPACE.Execute (commandQueue, "IOMAP", out ioString, context))
				return false;
			return IOSPACE.Parse (ioString, out digitalIOMap, out analogueIOMap);
		}

		#region IO MAP Types - C# representation of type maps

		/// <summary>
		/// IO map types.  
		/// </summary>
		public enum Direction
		{
			/// <summary>
			/// The numeric values of this enum index the arrays in DirectionList, so reordering the
			/// members changes which list each direction is stored in. Length is a count sentinel,
			/// not a direction.
			/// </summary>
			Input = 0,
			Output,
			Input_Output,
			BiDirectional,
			Length
		};

		public enum Hardware
		{
			/// <summary>
			/// The values of this enum index the HardwareList arrays. Length gives the number of
			/// lists to allocate and must stay last.
			/// </summary>
			Virtual = 0,
			Reserved,
			BuiltIn,
			Module,
			CANIO,
			CANopen,
			RTEX,
			ECAT,
			Unknown,
			Length
		};
		
		/// <summary>
		/// Identifies module types on ECAT bus.  
		/// </summary>
		public enum EtherCAT_Module_Type
		{
			IOMAP_EtherCAT_Module_Bus_Coupler = 0,
			IOMAP_EtherCAT_Module_Servo,
			IOMAP_EtherCAT_Module_Inverter,
			IOMAP_EtherCAT_Module_Output,
			IOMAP_EtherCAT_Module_Input_Output,
			IOMAP_EtherCAT_Module_Slice,
			IOMAP_EtherCAT_Module_Unknown,
		};

		/// <summary>
		/// Regular expression to parse the result of the IOMAP command
		/// </summary>
		private static Regex entryType = new Regex (@"\s*(?<s>[0-9]+)" +
		                                                @"\s*(?:-\s*(?<e>[0-9]+))?" +
		                                                @" : " +
		                                                @"(?:(?<t>Virtual)" +
		                                                @"|(?<t>Unknown)" +
		                                                @"|(?<t>Reserved)" +
		                                                @"|(?<t>Built-in Inputs)" +    
		                                                @"|(?<t>Built-in Outputs)" +
		                                                @"|(?<t>Built-in Bi-Directional IO)" +
		                                                @"|(?<t>Built-in) @ channel (?<ch>\d+)" +
		                                                @"|(?<t>Module) @ Slot (?<slot>[0-9]+)" +
		                                                @"|(?<t>CAN) P(?<p>[0-9]+) @ Address (?<a>[0-9]+)(?:\s+\(fw=v(?<f>[0-9]+\.[0-9]+\.[0-9]+)\))?" +
		                                                @"|(?<t>CANopen)" +
		                                                @"|(?<t>RTEX) @ Axis (?<a>[0-9]+)" +
		                                                @"|(?<t>ECAT) (?<t1>Bus Coupler|Servo|Inverter|Output Module|Bi-Directional IO|Slice IO|Unknown type|[\w\s]+?) @ Slot (?<slot>[0-9]+) \(Auto Inc Address = (?<a>[0-9]+)\)" +
		                                                @"|(?<d>[^[]+[^[ ]))" +
		                                                @"(?:\s+\[(?<ab>\d+)-bit, (?<ap>bipolar|unipolar)(?:, (?<av>\d+)V)?\])?" +
		                                                @"(?:\s+\(fw=v(?<f>[0-9]+\.[0-9]+\.[0-9]+)\))?"
		                                                , RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

		/// <summary>
		/// Holds the bit width, polarity and voltage of an analogue bank. Its values are set only
		/// through the constructor.
		/// </summary>
		[Serializable]
		public class AnalogueInfo
		{
			public int numBits { get; private set; }

			public bool isBipolar { get; private set; }

			public double voltage { get; private set; }

			public AnalogueInfo (int numBits, bool isBipolar, double voltage)
			{
				this.numBits = numBits;
				this.isBipolar = isBipolar;
				this.voltage = voltage;
			}
		} // AnalogueInfo 

		/// <summary>
		/// The skipDirection and skipRange flags decide which fields Equivalent ignores. Each
		/// subclass sets them through this constructor, and the base defaults ignore direction but
		/// compare range.
		/// </summary>
		[Serializable]
		public class Bank
		{
			public IOSPACE.Hardware hardware;
			public readonly bool skipDirection, skipRange, isDigital;
			public IOSPACE.AnalogueInfo analogueInfo;

			public int start { get; private set; }

			public int length { get; private set; }

			public IOSPACE.Direction direction { get; internal set; }

			public Bank (IOSPACE.Hardware  hardware,
			             IOSPACE.Direction direction,
			             bool   isDigital,
			             int    start,
			             int    length,
			             bool   skipDirection = true,
			             bool   skipRange = false)
			{
				this.hardware = hardware;
				this.direction = direction;
				this.isDigital = isDigital;
				this.start = start;
				this.length = length;
				this.skipDirection = skipDirection;
				this.skipRange = skipRange;
			}

			/// <summary>
			/// Banks are equivalent only when they share the same runtime type, hardware and
			/// digital flag. Direction and range also count unless that bank's skip flags say
			/// otherwise, and the flags checked are the ones on the bank being called.
			/// </summary>
			internal virtual bool Equivalent (object obj)
			{
				//if this and bank are of same type and they are equivalent, then we're done
				if (this.GetType () != obj.GetType ())
					return false;

				IOSPACE.Bank b = obj as IOSPACE.Bank;

				return (skipDirection || this.direction == b.direction)
				&& (skipRange || (this.start == b.start && this.length == b.length))
				&& this.hardware == b.hardware
				&& this.isDigital == b.isDigital;
			}

			/// <summary>
			/// MemberwiseClone makes a shallow copy, so the clone shares the analogueInfo reference
			/// with the original. Only start and length are replaced.
			/// </summary>
			internal Bank Clone (int newStart, int newLength)
			{
				Bank b = (Bank)this.MemberwiseClone ();
				b.start = newStart;
				b.length = newLength;
				return b;
			}
		} // Bank

		/// <summary>
		/// Unknown banks compare both direction and range, so same-range banks differing only in
		/// direction stay distinct.
		/// </summary>
		[Serializable]
		public class UnknownBank : Bank
		{
			public UnknownBank (IOSPACE.Direction direction, bool isDigital, int start, int length)
				: base (IOSPACE.Hardware.Unknown, direction, isDigital, start, length, false, false)
			{ }
		}

		/// <summary>
		/// Virtual banks skip both direction and range, so any two virtual banks of the same
		/// digital kind count as equivalent.
		/// </summary>
		[Serializable]
		public class VirtualBank : Bank
		{
			public VirtualBank (IOSPACE.Direction direction, bool isDigital, int start, int length)
				: base (IOSPACE.Hardware.Virtual, direction, isDigital, start, length, true, true)
			{ }
		} // VirtualBank

		/// <summary>
		/// Reserved banks, like CANopen banks below, ignore direction but compare range.
		/// </summary>
		[Serializable]
		public class ReservedBank : Bank
		{
			public ReservedBank (IOSPACE.Direction direction, bool isDigital, int start, int length)
				: base (IOSPACE.Hardware.Reserved, direction, isDigital, start, length, true, false)
			{ }
		} // ReservedBank

		[Serializable]
		public class CANopenBank : Bank
		{
			public CANopenBank (IOSPACE.Direction direction, bool isDigital, int start, int length)
				: base (IOSPACE.Hardware.CANopen, direction, isDigital, start, length, true, false)
			{ }
		} // CANopenBank

		/// <summary>
		/// Built-in banks compare both direction and range.
		/// </summary>
		[Serializable]
		public class BuiltInBank : Bank
		{
			public BuiltInBank (IOSPACE.Direction direction, bool isDigital, int start, int length)
				: base (IOSPACE.Hardware.BuiltIn, direction, isDigital, start, length, false, false)
			{ }
		} // BuiltInBank

		/// <summary>
		/// Module banks also need the same slot to be equivalent.
		/// </summary>
		[Serializable]
		public class ModuleBank : Bank
		{
			public int slot { get; private set; }

			public ModuleBank (IOSPACE.Direction direction, bool isDigital, int start, int length, int slot) 
				: base (IOSPACE.Hardware.Module, direction, isDigital, start, length, true, false)
			{
				this.slot = slot;
			}

			internal override bool Equivalent (object obj)
			{
				return base.Equivalent (obj) && (this.slot == ((ModuleBank)obj).slot);
			}
		} // ModuleBank

		/// <summary>
		/// Besides the base checks, CAN banks must match in P number, address and firmware text.
		/// </summary>
		[Serializable]
		public class CANIOBank : Bank
		{
			public int p_number { get; private set; }

			public int address { get; private set; }

			public string firmware_version { get; private set; }

			public CANIOBank (IOSPACE.Direction direction, bool isDigital, int start, int length, int p_number, int address, string firmware_version)
				: base (IOSPACE.Hardware.CANIO, direction, isDigital, start, length, true, false)
			{
				this.p_number = p_number;
				this.address = address;
				this.firmware_version = firmware_version;
			}

			internal override bool Equivalent (object obj)
			{
				return base.Equivalent (obj)
				&& (p_number == ((CANIOBank)obj).p_number)
				&& (address == ((CANIOBank)obj).address)
				&& (firmware_version == ((CANIOBank)obj).firmware_version);
			}
		} // CANIOBank

		/// <summary>
		/// RTEX banks must also share the same axis.
		/// </summary>
		[Serializable]
		public class RTEXBank : Bank
		{
			public int axis { get; private set; }

			public RTEXBank (IOSPACE.Direction direction, bool isDigital, int start, int length, int axis)
				: base (IOSPACE.Hardware.RTEX, direction, isDigital, start, length, true, false)
			{
				this.axis = axis;
			}

			internal override bool Equivalent (object obj)
			{
				return base.Equivalent (obj) && (this.axis == ((RTEXBank)obj).axis);
			}
		} // RTEXBank

		/// <summary>
		/// EtherCAT banks must also match in module type, slot and auto-increment address.
		/// </summary>
		[Serializable]
		public class EtherCATBank : Bank
		{
			public IOSPACE.EtherCAT_Module_Type module_type { get; private set; }

			public int slot { get; private set; }

			public int auto_inc_address { get; private set; }

			public EtherCATBank (IOSPACE.Direction direction, 
			                     bool isDigital, 
			                     int start, 
			                     int length, 
			                     IOSPACE.EtherCAT_Module_Type module_type,
			                     int slot, 
			                     int auto_inc_address)
				: base (IOSPACE.Hardware.ECAT, direction, isDigital, start, length, true, false)
			{
				this.module_type = module_type;
				this.slot = slot;
				this.auto_inc_address = auto_inc_address;
			}

			internal override bool Equivalent (object obj)
			{
				return base.Equivalent (obj)
				&& this.module_type == ((EtherCATBank)obj).module_type
				&& this.slot == ((EtherCATBank)obj).slot
				&& this.auto_inc_address == ((EtherCATBank)obj).auto_inc_address;
			}
		} // EtherCATBank

		/// <summary>
		/// Class describing the direction and segment start/end point
		/// </summary>
		[Serializable]
		public class Segment
		{
			public int start { get; internal set; }

			public int length { get; internal set; }

			public IOSPACE.Direction direction { get; internal set; }

			public readonly IOSPACE.Bank inputBank, outputBank;

			/// <summary>
			/// Each segment stores the first input bank and the first output bank that fully cover
			/// it. From those it derives the segment's direction: Input, Output, BiDirectional for
			/// equivalent banks merged into one clone, or Input_Output when the two banks differ.
			/// </summary>
			public Segment (int start, int length, IEnumerable<IOSPACE.Bank> inputBanks, IEnumerable<IOSPACE.Bank> outputBanks, bool combineEqualAsBiDirectional)
			{
				//start & length have to be calculated before creating Segment
				this.start = start;
				this.length = length;

				// FirstOrDefault uses list order, so when two banks overlap the one parsed earlier
				// covers the segment.
				inputBank = (inputBanks != null) ? inputBanks.FirstOrDefault (b => InsideBank (b)) : null;
				outputBank = (outputBanks != null) ? outputBanks.FirstOrDefault (b => InsideBank (b)) : null;

				// If neither bank covers the segment, direction keeps the enum default, Input.
				// SegmentList drops such segments.
				if (inputBank != null && outputBank == null)
					direction = IOSPACE.Direction.Input;
				else if (outputBank != null)
				{
					if (inputBank == null)
						direction = IOSPACE.Direction.Output;
					else if (combineEqualAsBiDirectional
					         && outputBank.Equivalent (inputBank))
					{
						//combine input and output into single bank
						Bank tempBank = inputBank.Clone (start, length);
						// The merged clone is limited to this segment's range and marked
						// BiDirectional, and both bank fields point to it. Later code relies on
						// reference equality to record it only once.
						direction = tempBank.direction = IOSPACE.Direction.BiDirectional;
						inputBank = outputBank = tempBank;
					}
					else
						direction = IOSPACE.Direction.Input_Output;
				}
				// This runs after direction has been set. A virtual input paired with a real
				// output therefore leaves direction as Input_Output with a null inputBank.
				if (inputBank != null && inputBank.hardware == IOSPACE.Hardware.Virtual)
				{
					// ignore virtual input bank unless the output bank is virtual too
					if (outputBank == null || outputBank.hardware != IOSPACE.Hardware.Virtual)
						inputBank = null;
				}
			} // Segment

			/// <summary>
			/// The copy shares the same bank objects instead of cloning them.
			/// </summary>
			public Segment (Segment segment)
			{
				this.inputBank = segment.inputBank;
				this.outputBank = segment.outputBank;
				this.start = segment.start;
				this.length = segment.length;
				this.direction = segment.direction;
			}

			/// <summary>
			/// The range is half-open. For start 4 and length 4, points 4 to 7 are inside and point
			/// 8 is not.
			/// </summary>
			public bool IsPointIn (int io_point)
			{
				return io_point >= start && io_point < start + length;
			}

			/// <summary>
			/// A bank contains the segment when it starts at or before the segment and ends at or
			/// after the segment's end. For example, a bank at 0 with length 8 contains the segment
			/// [4,8), but a bank at 0 with length 6 does not.
			/// </summary>
			public bool InsideBank (IOSPACE.Bank bank)
			{
				return bank.start <= start && !(bank.start + bank.length < start + length);
			}
		}

		/// <summary>
		/// Class defining the IO map.  Contains list of banks and the direction & hardware of each
		/// as well as a segment map
		/// </summary>
		[Serializable]
		public class IOSPACE_MAP
		{
			/// <summary>
			/// This indexer returns the live list of banks for a direction. The lists are empty
			/// until Populate runs and are rebuilt by each call to Populate.
			/// </summary>
			public List<IOSPACE.Bank> this[IOSPACE.Direction direction]
			{
				get { return this.direction [ (int)direction ]; }
			}

			public List<IOSPACE.Bank> this[IOSPACE.Hardware hardware]
			{
				get { return this.hardware [ (int)hardware ]; }
			}

			/// <summary>
			/// Returns the segment containing the IO point, or null if the point falls in a gap or
			/// outside every bank.
			/// </summary>
			public IOSPACE.Segment this[int io_point]
			{
				get { return this.segment[io_point]; }
			}

			public IEnumerable<IOSPACE.Segment> Segments
			{
				get { return this.segment; }
			}

			public void Clear ()
			{
				this.direction.Clear ();
				this.hardware.Clear ();
				this.segment.Clear ();
			}

			/// <summary>
			/// Segments must be built first, because the direction and hardware lists are derived
			/// only from the segments' banks. The success flags from the two populate steps are
			/// discarded.
			/// </summary>
			public void Populate (IEnumerable<IOSPACE.Bank> inputBanks, 
			                      IEnumerable<IOSPACE.Bank> outputBanks, 
			                      bool combineEqualAsBiDirectional)
			{
				this.segment.Init (inputBanks, outputBanks, combineEqualAsBiDirectional);
				this.PopulateDirection ();
				this.PopulateHardware ();
			}

			/// <summary>
			/// An exception inside the loop is swallowed. It stops the fill partway and the method
			/// returns whatever success value had been reached.
			/// </summary>
			private bool PopulateDirection ()
			{
				direction.Clear ();

				bool success = true;
				try
				{
					foreach (IOSPACE.Segment seg in segment)
					{
						if (seg.inputBank != null)
						{
							success &= direction.Add (seg.inputBank);
						}
						// A merged BiDirectional segment stores the same object in both fields,
						// and this check keeps it from being added twice.
						if (seg.outputBank != null && seg.outputBank != seg.inputBank)
						{
							success &= direction.Add (seg.outputBank);
						}
					}
				}
				catch (Exception) { }
				return success;
			}

			private bool PopulateHardware ()
			{
				hardware.Clear ();
				
				bool success = true;
				try
				{
					foreach (IOSPACE.Segment seg in segment)
					{
						if (seg.inputBank != null)
						{
							success &= hardware.Add (seg.inputBank);
						}
						if (seg.outputBank != null && seg.outputBank != seg.inputBank)
						{
							success &= hardware.Add (seg.outputBank);
						}
					}
				}
				catch (Exception) { }
				return success;
			}

			#region IOSPACE_MAP internal lists and variables

			private DirectionList direction = new DirectionList ();
			private HardwareList hardware = new HardwareList ();
			private SegmentList segment = new SegmentList ();

			/// <summary>
			/// A fixed array of bank lists, one per enum value. The size is set by each subclass
			/// from the Length member of its enum.
			/// </summary>
			private abstract class BankList
			{
				protected List<IOSPACE.Bank>[] list_array;

				public BankList (int length)
				{
					this.list_array = new List<IOSPACE.Bank>[length];
					for (int i = 0; i < length; ++i)
					{
						list_array [ i ] = new List<IOSPACE.Bank> ();
					}
				}

				public List<IOSPACE.Bank> this[int i]
				{
					get { return this.list_array [ i ]; }
				}

				public abstract bool Add (IOSPACE.Bank bank);

				/// <summary>
				/// Skips the bank if an equivalent one is already in the list. A bank that spans
				/// several segments is offered once per segment, so this check keeps only one copy.
				/// </summary>
				protected bool Add (List<IOSPACE.Bank> list, IOSPACE.Bank bank)
				{
					bool result = false;
					try
					{
						//search list for bank that's equivalent to bank
						bool isEquivalent = false;
						foreach (IOSPACE.Bank bankInList in list)
						{
							isEquivalent = bankInList.Equivalent (bank);
							if (isEquivalent)
								break;
						}

						//if no equivalent bank found, add it to list
						if (!isEquivalent)
							list.Add (bank);

						// The result is true whether the bank was added or skipped as a duplicate.
						// It is false only if the check threw.
						result = true;
					}
					catch (Exception) { }

					return result;
				}

				public void Clear ()
				{
					foreach (List<IOSPACE.Bank> list in this.list_array)
					{
						list.Clear ();
					}
				}
			} // BankList

			private class DirectionList : BankList
			{
				public DirectionList () : base ((int)IOSPACE.Direction.Length) { }

				public override bool Add (IOSPACE.Bank bank)
				{
					switch (bank.direction)
					{
						case IOSPACE.Direction.Input:
						case IOSPACE.Direction.Output:
						case IOSPACE.Direction.BiDirectional:
							return Add (this [ (int)bank.direction ], bank);
						// An Input_Output bank is recorded in three lists, and the chained AND
						// stops at the first list that fails.
						case IOSPACE.Direction.Input_Output:
							return Add (this [ (int)IOSPACE.Direction.Input ], bank)
							&& Add (this [ (int)IOSPACE.Direction.Output ], bank)
							&& Add (this [ (int)IOSPACE.Direction.Input_Output ], bank);
						default:
							return false;
					}
				}
			} // DirectionList

			private class HardwareList : BankList
			{
				public HardwareList () : base ((int)IOSPACE.Hardware.Length) { }

				/// <summary>
				/// The dedupe result is ignored here, so this method returns true unless an
				/// exception occurred.
				/// </summary>
				public override bool Add (IOSPACE.Bank bank)
				{
					bool result = false;
					try
					{
						Add (this [ (int)bank.hardware ], bank);
						result = true;
					}
					catch (Exception) { }
					return result;
				}
			} // HardwareList

			private class SegmentList : IEnumerable<IOSPACE.Segment>
			{
				/// <summary>
				/// A linear search over the segments, which returns the first segment containing
				/// the point, or null.
				/// </summary>
				public IOSPACE.Segment this[int io_point]
				{
					get {
						int i = 0;
						while (i < this.segment_list.Count && !segment_list [ i ].IsPointIn (io_point))
							++i;
				
						return i < segment_list.Count ? segment_list [ i ] : null;
					}
				}

				public IEnumerator<IOSPACE.Segment> GetEnumerator ()
				{
					return this.segment_list.GetEnumerator ();
				}
				System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
				{
					return this.segment_list.GetEnumerator ();
				}

				/// <summary>
				/// Clears the previous segments. If both bank sources are null or empty, it leaves
				/// the list empty.
				/// </summary>
				public void Init (IEnumerable<IOSPACE.Bank> inputBanks,
				                  IEnumerable<IOSPACE.Bank> outputBanks,
				                  bool combineEqualAsBiDirectional)
				{
					segment_list.Clear ();

					if ((inputBanks == null || !inputBanks.Any ())
					    && (outputBanks == null || !outputBanks.Any ()))
					{
						return;
					}

					List<IOSPACE.Bank> allBanks = new List<IOSPACE.Bank> ();
					if (inputBanks != null) allBanks.AddRange (inputBanks);
					if (outputBanks != null) allBanks.AddRange (outputBanks);

					// The segment boundaries are every bank start and end. For example, an input
					// bank at 0 with length 8 and an output bank at 4 with length 8 give
					// boundaries 0, 4, 8 and 12, producing segments [0,4) Input, [4,8)
					// Input_Output and [8,12) Output.
					List<int> blocks = allBanks.Select (b => b.start) // start points
							.Concat (allBanks.Select (b => b.start + b.length)) // end points
							.Distinct () // only unique
							.ToList (); //and when sorted....
					blocks.Sort ();
	
					for (int i = 1; i < blocks.Count; ++i)
					{
						Segment segmentToAdd = new Segment (blocks [ i - 1 ],
						                                    blocks [ i ] - blocks [ i - 1 ],
						                                    inputBanks,
						                                    outputBanks,
						                                    combineEqualAsBiDirectional);
	
						// Gaps between banks produce segments with no covering bank, and those
						// segments are discarded here.
						if (segmentToAdd.inputBank != null || segmentToAdd.outputBank != null)
						{
							segment_list.Add (segmentToAdd);
						}
					}
				}

				public void Clear ()
				{
					this.segment_list.Clear ();
				}

				private List<IOSPACE.Segment> segment_list = new List<IOSPACE.Segment> ();
			} // SegmentList

			#endregion IOSPACE_MAP internal lists and variables

		} // IOSPACE_MAP

		#endregion IO MAP Types - C# representation of type maps
	}
}
