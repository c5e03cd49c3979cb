/*
 * Keeps up to MAX_RECORDS ghost runs for a track, each stored as serialized strings with its frame
 * count. The list is sorted by ascending frame count, so index 0 has the fewest frames. Both
 * AddGhostRecord overloads enforce the cap by rejecting or replacing the entry with the most
 * frames. The getters decode records and kart stats through StorageManager on each call and return
 * null, empty or -1 for bad indices.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackGhostRecords
{
 		internal List<GhostRecord> ghostRecords;
 		public const int MAX_RECORDS = 10;
 		private const int BEST_RECORD_INDEX = 0;
 		
 		public TrackGhostRecords()
 		{
 				ghostRecords = new List<GhostRecord>(MAX_RECORDS);
 		}
 		public TrackGhostRecords(TrackGhostRecords other)
 		{
 				ghostRecords = new List<GhostRecord>(MAX_RECORDS);
 				for (int i = 0; i < other.GetRecordCount(); i++)
 				{
 						KartStateRecorder current = other.GetGhostRecord(i);
 						KartStatsGhost kart = other.GetGhostKart(i);
 						// Each record is decoded from the source and deep-copied. Player info is
 						// not carried over.
 						AddGhostRecord(new KartStateRecorder(current), new KartStatsGhost(kart), true, null);
 				}
 		}
 		
 		public int GetBestRecordIndex()
 		{
 				// Always 0, because the list is sorted by ascending frame count.
 				return BEST_RECORD_INDEX;
 		}
 		public int GetRecordCount()
 		{
 				return Mathf.Min(ghostRecords.Count, MAX_RECORDS);
 		}
 		
 		public bool AddGhostRecord(KartStateRecorder recorder, KartStatsGhost kart, bool replaceWorst = true, PlayerInfo playerInfo = null)
 		{
 				//cap the amount of records per track, can only add new records if current count is lower, or if it has at least a better time than the worst one
 				if (ghostRecords.Count >= MAX_RECORDS)
 				{
 						// When full, a new record may take no more frames than the current worst,
 						// and a tie replaces it. With a worst of 3000 frames, 3000 is accepted and
 						// 3001 rejected.
 						if (!replaceWorst)
 								return false;
 						if (recorder.GetTotalFrames() > ghostRecords[ghostRecords.Count - 1].frameCount)
 								return false;
 						ghostRecords.RemoveAt(ghostRecords.Count - 1);
 				}
 				
 				GhostRecord newRecord = new GhostRecord(recorder, kart, playerInfo);
 				ghostRecords.Add(newRecord);
 				// List.Sort is not stable, so records with equal frame counts can end up in any
 				// order.
 				ghostRecords.Sort((r1, r2) => r1.frameCount.CompareTo(r2.frameCount));
 				return true;
 		}
 		public bool AddGhostRecord(string id, string record, int frameCount, string kart, PlayerInfo playerInfo, bool replaceWorst = true)
 		{
 				//cap the amount of records per track, can only add new records if current count is lower, or if it has at least a better time than the worst one
 				if (ghostRecords.Count >= MAX_RECORDS)
 				{
 						if (!replaceWorst)
 								return false;
 						if (frameCount > ghostRecords[ghostRecords.Count - 1].frameCount)
 								return false;
 						ghostRecords.RemoveAt(ghostRecords.Count - 1);
 				}
 				
 				GhostRecord newRecord = new GhostRecord(id, record, kart, playerInfo, frameCount);
 				ghostRecords.Add(newRecord);
 				ghostRecords.Sort((r1, r2) => r1.frameCount.CompareTo(r2.frameCount));
 				return true;
 		}
 		
 		private bool IsIndexValid(int index)
 		{
 				// The MAX_RECORDS bound matches GetRecordCount, so an index past the cap is
 				// invalid.
 				return index >= 0 && index < ghostRecords.Count && index < MAX_RECORDS;
 		}
 		
 		public string GetGhostRecordId(int index)
 		{
 				if (IsIndexValid(index))
 						return ghostRecords[index].id;
 						
 				return string.Empty;
 		}
 		public KartStateRecorder GetGhostRecord(int index)
 		{
 				KartStateRecorder recorder;
 				// Decodes a new recorder on each call. Returns null for a bad index or when
 				// decoding fails.
 				if (IsIndexValid(index) && StorageManager.GetGhostRecordFromStr(ghostRecords[index].id, ghostRecords[index].record, out recorder))
 						return recorder;
 				return null;
 		}
 		public string GetGhostRecordStr(int index)
 		{
 				if (IsIndexValid(index))
 						return ghostRecords[index].record;
 				return null;
 		}
 		public KartStatsGhost GetGhostKart(int index)
 		{
 				KartStatsGhost realKart;
 				if (IsIndexValid(index) && StorageManager.GetGhostKartFromStr(ghostRecords[index].kart, true, out realKart))
 						return realKart;
 				return null;
 		}
 		public float GetGhostRecordTimeInSeconds(int index)
 		{
 				if (IsIndexValid(index))
 						return ghostRecords[index].frameCount * 0.2f;
 				return -1;
 		}
 		public string GetGhostStatsStr(int index)
 		{
 				if (IsIndexValid(index))
 						return ghostRecords[index].kart;
 				return null;
 		}
}
