/*
 * Records a kart's run as one input state per fixed physics step plus a parameters snapshot every
 * PARAM_FREQUENCY steps, marks the frames where laps begin, and replays the run frame by frame.
 * AddState and SetLap build the recording. Rewind and Step, or GetStateAt for random access, read
 * it back through the shared currInputStateIndex cursor. ToByteArray writes the latest format and
 * encrypts it with AES. FromByteArray decrypts and rebuilds the frame lists from any of three
 * format versions, and IsByteConversionCorrect round-trips one through the other. The timing
 * getters turn frame counts into seconds with Time.fixedDeltaTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KartStateRecorder
{
 		/// <summary>
 		/// A KartParamsState is kept for frame 0 and every 50th frame after it, found at
 		/// paramsStates[f / 50]. Frame 100 reads entry 2, and frame 120 has none.
 		/// </summary>
 		public const int PARAM_FREQUENCY = 50;
 		public const int LATEST_VERSION = 3;
 		/// <summary>
 		/// Passphrase passed both to AES.EncryptBytes in ToByteArray and to AES.DecryptBytes in
 		/// FromByteArray, so data can only be read back with the value it was written with.
 		/// </summary>
 		private const string kartRecordingPW = "<KART_RECORDING_PASSWORD>";
 		private List<KartInputState> inputStates;
 		/// <summary>
 		/// AddState keeps this at ceil(inputStates.Count / PARAM_FREQUENCY) entries, so 120 frames
 		/// give 3 entries, for frames 0, 50 and 100.
 		/// </summary>
 		private List<KartParamsState> paramsStates;
 		/// <summary>
 		/// Frame indices where laps begin. AddState adds 0 on the very first frame, and each later
 		/// SetLap adds the frame count at that moment.
 		/// </summary>
 		private List<int> lapIndexes;
 		/// <summary>
 		/// When true, Step wraps the cursor back to frame 0 after the last frame instead of
 		/// returning false.
 		/// </summary>
 		public bool loop;
 		
 		/// <summary>
 		/// FromByteArray overwrites this with the version read from the data. ToByteArray writes
 		/// LATEST_VERSION whatever this holds.
 		/// </summary>
 		public int version = LATEST_VERSION;
 		private string ghostId = string.Empty;
 		public bool isRecordingValid = true;
 		
 		public KartStateRecorder(string ghostId)
 		{
 				this.ghostId = ghostId;
 				Reset();
 		}
 		public KartStateRecorder(KartStateRecorder other)
 		{
 				ghostId = other.ghostId;
 				version = other.version;
 				
 				inputStates = new List<KartInputState>();
 				paramsStates = new List<KartParamsState>();
 				lapIndexes = new List<int>(other.lapIndexes);
 				for (int i = 0; i < other.inputStates.Count; i++)
 				{
 						inputStates.Add(new KartInputState(other.inputStates[i]));
 				}
 				for (int i = 0; i < other.paramsStates.Count; i++)
 				{
 						paramsStates.Add(new KartParamsState(other.paramsStates[i]));
 				}
 				currInputStateIndex = 0;
 		}
 		
 		/// <summary>
 		/// Playback cursor shared by Step, Rewind and Reset. It indexes inputStates, not
 		/// paramsStates.
 		/// </summary>
 		internal int currInputStateIndex { get; private set; }
 		
 		public string GetGhostId()
 		{
 				return ghostId;
 		}
 		/// <summary>
 		/// Each frame counts as one fixed step, so 1500 frames at a fixedDeltaTime of 0.02 give 30
 		/// seconds.
 		/// </summary>
 		public float GetTotalTime()
 		{
 				return inputStates.Count * Time.fixedDeltaTime;
 		}
 		/// <summary>
 		/// Time since the last lap mark. With 1500 frames and the last mark at 1000, that is 500
 		/// frames, or 10 seconds at 0.02. Returns 0 while no mark exists, as after Reset.
 		/// </summary>
 		public float GetCurrentLapTimeInSeconds()
 		{
 				if (lapIndexes.Count > 0)
 				{
 						return (inputStates.Count - lapIndexes[lapIndexes.Count - 1]) * Time.fixedDeltaTime;
 				}
 				return 0;
 		}
 		/// <summary>
 		/// Needs two marks: the start of the finished lap and the start of the current one. Marks
 		/// at 0 and 1000 give 1000 frames. Returns -1 with fewer than two marks.
 		/// </summary>
 		public float GetLastLapTimeInSeconds()
 		{
 				if (lapIndexes.Count > 1)
 				{
 						return (lapIndexes[lapIndexes.Count - 1] - lapIndexes[lapIndexes.Count - 2]) * Time.fixedDeltaTime;
 				}
 				return -1;
 		}
 		public int GetTotalFrames()
 		{
 				return inputStates.Count;
 		}
 		public void Reset()
 		{
 				inputStates = new List<KartInputState>();
 				paramsStates = new List<KartParamsState>();
 				lapIndexes = new List<int>();
 				
 				currInputStateIndex = 0;
 		}
 		public void Rewind()
 		{
 				currInputStateIndex = 0;
 		}
 		
 		/// <summary>
 		/// Returns the frame under the cursor and moves the cursor on. paramsState stays null
 		/// except on multiples of PARAM_FREQUENCY. On an empty recording this returns false before
 		/// the modulo below can divide by zero.
 		/// </summary>
 		public bool Step(out KartInputState inputState, out KartParamsState paramsState)
 		{
 				inputState = null;
 				paramsState = null;
 				
 				if (currInputStateIndex >= inputStates.Count)
 						return false;
 						
 				inputState = inputStates[currInputStateIndex];
 				if (currInputStateIndex % PARAM_FREQUENCY == 0)
 						paramsState = paramsStates[currInputStateIndex / PARAM_FREQUENCY];
 						
 				//advance to next
 				currInputStateIndex++;
 				// With 120 frames, stepping frame 119 gives 120 % 120 = 0, so playback restarts at
 				// frame 0 and its snapshot is returned again.
 				if (loop)
 						currInputStateIndex = currInputStateIndex % inputStates.Count;
 						
 				return true;
 		}
 		/// <summary>
 		/// paramState is stored only when the new frame's index is a multiple of PARAM_FREQUENCY
 		/// and is ignored otherwise, which keeps paramsStates aligned with index / PARAM_FREQUENCY.
 		/// The first call also marks the start of lap one at frame 0.
 		/// </summary>
 		public void AddState(KartInputState inputState, KartParamsState paramState)
 		{
 				if (inputStates.Count == 0)
 				{
 						SetLap();
 				}
 				
 				// This is tested before inputStates.Add, so Count is the index the new frame is
 				// about to take.
 				if (inputStates.Count % PARAM_FREQUENCY == 0)
 				{
 						paramsStates.Add(paramState);
 				}
 				inputStates.Add(inputState);
 		}
 		public void SetLap()
 		{
 				lapIndexes.Add(inputStates.Count);
 		}
 		/// <summary>
 		/// Random-access form of Step that leaves the cursor alone. Any index outside the frames,
 		/// negative ones included, returns false with null outputs.
 		/// </summary>
 		public bool GetStateAt(int index, out KartInputState inputState, out KartParamsState paramsState)
 		{
 				inputState = null;
 				paramsState = null;
 				
 				if (index >= 0 && index < inputStates.Count)
 				{
 						inputState = inputStates[index];
 						if (index % PARAM_FREQUENCY == 0)
 								paramsState = paramsStates[index / PARAM_FREQUENCY];
 						return true;
 				}
 				               
 				return false;
 		}
 		/// <summary>
 		/// Compares the counts first, then each pair of frames in order, logging and returning
 		/// false at the first mismatch. Lap marks, ghost id and version are not compared.
 		/// </summary>
 		public bool IsEqual(KartStateRecorder other)
 		{
 				if (inputStates.Count != other.inputStates.Count)
 				{
 						Debug.LogError("Different input state count! original: " + inputStates.Count + " - other: " + other.inputStates.Count);
 						return false;
 				}
 				if (paramsStates.Count != other.paramsStates.Count)
 				{
 						Debug.LogError("Different params state count! original: " + paramsStates.Count + " - other: " + other.paramsStates.Count);
 						return false;
 				}
 				for (int i = 0; i < inputStates.Count; i++)
 				{
 						if (!inputStates[i].IsEqual(other.inputStates[i]))
 						{
 								Debug.LogError("Different input state at " + i + "!");
 								return false;
 						}
 				}
 				for (int i = 0; i < paramsStates.Count; i++)
 				{
 						if (!paramsStates[i].IsEqual(other.paramsStates[i]))
 						{
 								Debug.LogError("Different params state at " + i + "!");
 								return false;
 						}
 				}
 				return true;
 		}
 		
 		//version
 		public byte[] ToByteArray()
 		{
 				// Layout: version, frequency and frame count as ints. Each frame then holds the
 				// axis byte, the button bits and the distance to track, then the optional fields
 				// the button bits announce. Every PARAM_FREQUENCY-th frame adds position and
 				// rotation. The version 3 branch of FromByteArray reads in this exact order.
 				UnitySerializer serializer = new UnitySerializer();
 				serializer.Serialize(LATEST_VERSION);
 				
 				//meta info
 				serializer.Serialize((int)PARAM_FREQUENCY);
 				
 				serializer.Serialize((int)inputStates.Count); //can be converted into int32
 				for (int j = 0; j < inputStates.Count; j++)
 				{
 						serializer.Serialize(inputStates[j].GetAxisByte());
 						serializer.Serialize(inputStates[j].GetButtons());
 						serializer.Serialize(inputStates[j].m_currDistanceToTrack);
 						// The reader decodes the button byte first and uses these same flags to
 						// decide whether the extra byte and each force follow, so a flag and its
 						// field go together.
 						if (inputStates[j].GetButton(InputButtonType.ExtraByte))
 								serializer.Serialize(inputStates[j].GetExtraButtons());
 						if (inputStates[j].GetButton(InputButtonType.InnerExternalForce))
 								serializer.Serialize(inputStates[j].m_currInnerExternalForce);
 						if (inputStates[j].GetButton(InputButtonType.OuterExternalForce))
 								serializer.Serialize(inputStates[j].m_currOuterExternalForce);
 								
 						//only input params as frequent
 						if (j % PARAM_FREQUENCY == 0)
 						{
 								int index = j / PARAM_FREQUENCY;
 								serializer.Serialize(paramsStates[index].currPosition);
 								serializer.Serialize(paramsStates[index].currRotation);
 						}
 				}
 				
 				//encrypt?
 				byte[] final = Common.Cryptography.AES.EncryptBytes(serializer.ByteArray, kartRecordingPW, true, 2);
 				return final;
 		}
 		/// <summary>
 		/// Decrypts the data, then rebuilds both lists for the version stored in it. The frequency
 		/// read from the data decides which frames carry position and rotation. Returns false on
 		/// failed decryption, an unknown version or any exception while reading. Lap marks, ghost
 		/// id and cursor are not touched.
 		/// </summary>
 		public bool FromByteArray(byte[] bytes)
 		{
 				//decrypt?
 				bytes = Common.Cryptography.AES.DecryptBytes(bytes, kartRecordingPW, true);
 				if (bytes == null)
 						return false;
 						
 				// Both lists are replaced before parsing, so after a failure they hold whatever
 				// frames were read before the error.
 				inputStates = new List<KartInputState>();
 				paramsStates = new List<KartParamsState>();
 				
 				try
 				{
 						UnitySerializer serializer = new UnitySerializer(bytes);
 						version = serializer.DeserializeInt();
 						switch (version)
 						{
 								// Version 1 frames carry only the axis and button bytes. No other
 								// input field is set.
 								case 1:
 								{
 										int frequency = serializer.DeserializeInt();
 										
 										int count = serializer.DeserializeInt();
 										for (int i = 0; i < count; i++)
 										{
 												KartInputState state;
 												state = new KartInputState();
 												state.SetAxisByte(serializer.DeserializeByte());
 												state.SetButtons(serializer.DeserializeByte());
 												inputStates.Add(state);
 												
 												//only input params as frequent
 												if (i % frequency == 0)
 												{
 														KartParamsState current = new KartParamsState()
 														{
 																currPosition = serializer.DeserializeVector3(),
 																currRotation = serializer.DeserializeQuaternion()
 														};
 														paramsStates.Add(current);
 												}
 										}
 										break;
 								}
 								// Version 2 adds the flag-dependent extra byte and the two
 								// external forces. A force becomes Vector3.zero when its flag is
 								// clear.
 								case 2:
 								{
 										int frequency = serializer.DeserializeInt();
 										
 										int count = serializer.DeserializeInt();
 										for (int i = 0; i < count; i++)
 										{
 												KartInputState state;
 												state = new KartInputState();
 												state.SetAxisByte(serializer.DeserializeByte());
 												state.SetButtons(serializer.DeserializeByte());
 												if (state.GetButton(InputButtonType.ExtraByte))
 														state.SetExtraButtons(serializer.DeserializeByte());
 												state.SetInnerExternalForce(state.GetButton(InputButtonType.InnerExternalForce) ? serializer.DeserializeVector3() : Vector3.zero);
 												state.SetOuterExternalForce(state.GetButton(InputButtonType.OuterExternalForce) ? serializer.DeserializeVector3() : Vector3.zero);
 												inputStates.Add(state);
 												
 												//only input params as frequent
 												if (i % frequency == 0)
 												{
 														KartParamsState current = new KartParamsState()
 														{
 																currPosition = serializer.DeserializeVector3(),
 																currRotation = serializer.DeserializeQuaternion()
 														};
 														paramsStates.Add(current);
 												}
 										}
 										break;
 								}
 								// Version 3 is the layout ToByteArray writes: version 2 plus the
 								// distance-to-track float right after the button byte.
 								case 3:
 								{
 										int frequency = serializer.DeserializeInt();
 										
 										int count = serializer.DeserializeInt();
 										for (int i = 0; i < count; i++)
 										{
 												KartInputState state;
 												state = new KartInputState();
 												state.SetAxisByte(serializer.DeserializeByte());
 												state.SetButtons(serializer.DeserializeByte());
 												state.m_currDistanceToTrack = serializer.DeserializeFloat();
 												if (state.GetButton(InputButtonType.ExtraByte))
 														state.SetExtraButtons(serializer.DeserializeByte());
 												state.SetInnerExternalForce(state.GetButton(InputButtonType.InnerExternalForce) ? serializer.DeserializeVector3() : Vector3.zero);
 												state.SetOuterExternalForce(state.GetButton(InputButtonType.OuterExternalForce) ? serializer.DeserializeVector3() : Vector3.zero);
 												inputStates.Add(state);
 												
 												//only input params as frequent
 												if (i % frequency == 0)
 												{
 														KartParamsState current = new KartParamsState()
 														{
 																currPosition = serializer.DeserializeVector3(),
 																currRotation = serializer.DeserializeQuaternion()
 														};
 														paramsStates.Add(current);
 												}
 										}
 										break;
 								}
 								default:
 								{
 										Debug.LogError("KartStateRecorder: Non-existant version!");
 										return false;
 								}
 						}
 				}
 				catch
 				{
 						// Any exception thrown while reading ends here and is reported as false
 						// rather than passed to the caller.
 						Debug.LogError("KartStateRecorder: Error reading byte array!");
 						return false;
 				}
 				return true;
 		}
 		/// <summary>
 		/// Writes this recording, reads it into a fresh recorder and compares the two with IsEqual,
 		/// which logs the first difference.
 		/// </summary>
 		public bool IsByteConversionCorrect()
 		{
 				KartStateRecorder testRecorder = new KartStateRecorder(string.Empty);
 				testRecorder.FromByteArray(ToByteArray());
 				return IsEqual(testRecorder);
 		}
}
