/*
 * Keeps named snapshots of the live command queues in one JSON file. The file is loaded lazily
 * into a single static SaveFileData on first access and rewritten whole after every change. Each
 * public mutator goes through EnsureLoaded, edits data.saves in memory, then calls WriteSaveFile,
 * which swaps a temp file into place and raises OnSavesChanged. On first load it also imports two
 * older on-disk formats once, and records flags in the file so they are not imported again. Apply
 * turns a SavedQueue back into live queues through QueueManager, skipping entries whose pickup is
 * unknown or whose tier has no live queue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using RoR2;
using UnityEngine;

namespace CommandQueue
{
    /// <summary>
    /// Named command queue saves, persisted to
    /// BepInEx/config/CommandQueue.saves.json.
    /// </summary>
    public static class SaveManager
    {
        /// <summary>
        /// Upper bound applied to each entry's count when loading and when parsing old formats; a
        /// stored 1500 loads as 999.
        /// </summary>
        public const int MaxStackCount = 999;
        /// <summary>
        /// SanitizeName cuts longer names to this many characters.
        /// </summary>
        public const int MaxNameLength = 40;

        [Serializable]
        public class SavedEntry
        {
            /// <summary>
            /// Pickup text as produced by PickupIndex.ToString when capturing, and turned back into
            /// an index by PickupCatalog.FindPickupIndex in Apply.
            /// </summary>
            public string pickup;
            /// <summary>
            /// Stored exactly as captured or parsed; Apply clamps it into 0..MaxStackCount and
            /// skips entries that end up at zero.
            /// </summary>
            public int count;
        }

        [Serializable]
        public class SavedQueue
        {
            /// <summary>
            /// Eight hex characters from NewId; Find, OverwriteSave, RenameSave, DeleteSave and
            /// LoadSave all match saves by this value.
            /// </summary>
            public string id;
            public string name;
            /// <summary>
            /// Unix seconds in UTC. Old slot imports use the import time, and pipe-format imports
            /// use the parsed timestamp, or 0 when it does not parse.
            /// </summary>
            public long createdAt;
            public long updatedAt;
            /// <summary>
            /// Flattened across all tiers; Apply recovers each entry's tier from its pickup.
            /// </summary>
            public List<SavedEntry> entries = new List<SavedEntry>();

            /// <summary>
            /// Repeat toggles, stored as tier names. Kept as a separate list; save files
            /// without it load with an empty list.
            /// </summary>
            public List<string> repeatTiers = new List<string>();

            /// <summary>Number of items involved overall (count is per stack entry).</summary>
            public int ItemCount => entries.Sum(e => Math.Max(0, e.count));
        }

        /// <summary>
        /// Root object of the JSON file, written and read with Unity's JsonUtility, so only its
        /// public fields are stored.
        /// </summary>
        [Serializable]
        private class SaveFileData
        {
            public int version = 1;
            /// <summary>
            /// Persisted once-only flags. After a corrupt file is moved aside they start false
            /// again, so both imports run again.
            /// </summary>
            public bool importedLegacySlots;
            public bool importedCommandQueueExtended;
            public List<SavedQueue> saves = new List<SavedQueue>();
        }

        /// <summary>
        /// All three counters are sums of item counts, not numbers of entries; unknownItems and
        /// disabledTierItems are the amounts Apply skipped.
        /// </summary>
        public struct LoadResult
        {
            public int loadedItems;
            public int unknownItems;
            public int disabledTierItems;
        }

        /// <summary>
        /// Null until EnsureLoaded runs, then never reset; every member that reads it calls
        /// EnsureLoaded first, directly or through Find.
        /// </summary>
        private static SaveFileData data;

        /// <summary>
        /// Raised at the end of WriteSaveFile whether or not the disk write succeeded.
        /// </summary>
        public static event Action OnSavesChanged;

        private static string SaveFilePath => Path.Combine(Paths.ConfigPath, "CommandQueue.saves.json");

        /// <summary>
        /// Exposes the live list itself, typed as read-only, so later changes made by this class
        /// show up through it.
        /// </summary>
        public static IReadOnlyList<SavedQueue> Saves
        {
            get
            {
                EnsureLoaded();
                return data.saves;
            }
        }

        /// <summary>
        /// Does its work only on the first call. Each import step that runs appends to data.saves,
        /// and the file is written back only when at least one did; because the flags are
        /// persisted, that normally happens once per file.
        /// </summary>
        private static void EnsureLoaded()
        {
            if (data != null)
            {
                return;
            }

            // A missing file and an unreadable one both give null here, which yields an empty data
            // set with both import flags false.
            data = ReadSaveFile() ?? new SaveFileData();

            bool dirty = false;

            // Bring in saves from the old 10-slot system so nothing is lost.
            if (!data.importedLegacySlots)
            {
                ImportLegacySlots();
                data.importedLegacySlots = true;
                dirty = true;
            }

            // Also bring in saves from a previous install of CommandQueueExtended, which wrote
            // its own format (lines of '|'-separated fields).
            if (!data.importedCommandQueueExtended)
            {
                ImportCommandQueueExtended();
                data.importedCommandQueueExtended = true;
                dirty = true;
            }

            if (dirty)
            {
                WriteSaveFile();
            }
        }

        /// <summary>
        /// Returns null when the file is absent or fails to parse. On success it fills in a missing
        /// id, entries list or repeatTiers list on each save, so files lacking those fields still
        /// load.
        /// </summary>
        private static SaveFileData ReadSaveFile()
        {
            string path = SaveFilePath;
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var loaded = JsonUtility.FromJson<SaveFileData>(File.ReadAllText(path));
                if (loaded == null || loaded.saves == null)
                {
                    throw new FormatException("missing saves list");
                }

                // Null elements in the JSON array are dropped before the loop below dereferences
                // them.
                loaded.saves.RemoveAll(s => s == null);
                foreach (var save in loaded.saves)
                {
                    if (string.IsNullOrEmpty(save.id))
                    {
                        save.id = NewId();
                    }
                    if (save.entries == null)
                    {
                        save.entries = new List<SavedEntry>();
                    }
                    if (save.repeatTiers == null)
                    {
                        save.repeatTiers = new List<string>();
                    }
                }
                return loaded;
            }
            catch (Exception e)
            {
                // Never clobber unreadable data: move it aside and start fresh.
                string backup = $"{path}.corrupt-{DateTime.Now:yyyyMMdd-HHmmss}";
                // The backup name carries the local time to the second. If the move fails the
                // error is logged, and loading still continues with no saves.
                Debug.LogError($"[CommandQueue] Could not read {path} ({e.Message}). Moving it to {backup} and starting with no saves.");
                try
                {
                    File.Move(path, backup);
                }
                catch (Exception moveError)
                {
                    Debug.LogError(moveError);
                }
                return null;
            }
        }

        /// <summary>
        /// Serializes the whole data object rather than a change, so any in-memory edit is
        /// persisted by the next call. Every exception is logged instead of thrown.
        /// </summary>
        private static void WriteSaveFile()
        {
            string path = SaveFilePath;
            string tempPath = path + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));

                // Write the full document to a temp file first, then swap it into place.
                // A crash or power loss mid-write therefore leaves either the old complete
                // file or the new complete file, never a truncated one.
                File.WriteAllText(tempPath, JsonUtility.ToJson(data, true));
                // File.Replace needs an existing destination, so the first write just renames the
                // temp file into place.
                if (!File.Exists(path))
                {
                    File.Move(tempPath, path);
                }
                else
                {
                    try
                    {
                        // Keeps the previous contents in a .bak file next to the save file.
                        File.Replace(tempPath, path, path + ".bak");
                    }
                    catch (PlatformNotSupportedException)
                    {
                        // File.Replace is not supported everywhere. Keep the same guarantee another way:
                        // the previous file is preserved as .bak before it is removed, and it
                        // is only removed once the new contents are fully in place.
                        File.Copy(path, path + ".bak", true);
                        File.Delete(path);
                        File.Move(tempPath, path);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[CommandQueue] Failed to write saves to {path}: {e}");
            }

            OnSavesChanged?.Invoke();
        }

        private static string NewId()
        {
            // Takes the first 8 of the 32 lowercase hex digits of a new GUID.
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Trims first, then removes control characters, then truncates; null becomes empty. For
        /// example, a space, a, a tab, b and a space trims to a, tab, b, which becomes "ab".
        /// Callers treat an empty result as no usable name.
        /// </summary>
        public static string SanitizeName(string name)
        {
            name = (name ?? "").Trim();
            name = new string(name.Where(c => !char.IsControl(c)).ToArray());
            if (name.Length > MaxNameLength)
            {
                name = name.Substring(0, MaxNameLength);
            }
            return name;
        }

        private static List<SavedEntry> CaptureCurrentQueues(out List<string> repeatTiers)
        {
            // Tiers with repeat on are stored by name from ModConfig.GetTierName, and Apply turns
            // each name back into tiers with ItemTierSet.Deserialize.
            repeatTiers = QueueManager.mainQueues.Keys
                .Where(QueueManager.DoesRepeat)
                .Select(ModConfig.GetTierName)
                .ToList();

            // Entries keep their order within each tier, with the tiers in the enumeration order
            // of mainQueues.
            return QueueManager.mainQueues
                .SelectMany(pair => pair.Value)
                .Select(entry => new SavedEntry
                {
                    pickup = entry.pickupIndex.ToString(),
                    count = entry.count
                })
                .ToList();
        }

        public static SavedQueue CreateSave(string name)
        {
            EnsureLoaded();
            name = SanitizeName(name);
            if (name.Length == 0)
            {
                // With two saves already present, an empty name becomes "Save 3". The number
                // follows the list length, so after deletions it can repeat an existing name.
                name = $"Save {data.saves.Count + 1}";
            }

            var save = new SavedQueue
            {
                id = NewId(),
                name = name,
                createdAt = Now(),
                updatedAt = Now(),
                entries = CaptureCurrentQueues(out var repeatTiers),
                repeatTiers = repeatTiers
            };
            // Newest saves go to the front of the list.
            data.saves.Insert(0, save);
            WriteSaveFile();
            return save;
        }

        /// <summary>
        /// An unknown id is ignored without writing. The name and createdAt stay unchanged.
        /// </summary>
        public static void OverwriteSave(string id)
        {
            var save = Find(id);
            if (save == null)
            {
                return;
            }
            save.entries = CaptureCurrentQueues(out var repeatTiers);
            save.repeatTiers = repeatTiers;
            save.updatedAt = Now();
            WriteSaveFile();
        }

        public static void RenameSave(string id, string newName)
        {
            var save = Find(id);
            newName = SanitizeName(newName);
            // Sanitizing happens after the lookup; an unknown id, or a name that sanitizes to
            // empty, leaves the save as it was and skips the write.
            if (save == null || newName.Length == 0)
            {
                return;
            }
            save.name = newName;
            WriteSaveFile();
        }

        public static void DeleteSave(string id)
        {
            EnsureLoaded();
            // Writes only when at least one save was removed.
            if (data.saves.RemoveAll(s => s.id == id) > 0)
            {
                WriteSaveFile();
            }
        }

        public static SavedQueue Find(string id)
        {
            EnsureLoaded();
            return data.saves.FirstOrDefault(s => s.id == id);
        }

        /// <summary>
        /// An unknown id returns a zeroed LoadResult and leaves the live queues alone.
        /// </summary>
        public static LoadResult LoadSave(string id)
        {
            var save = Find(id);
            return save != null ? Apply(save) : default;
        }

        /// <summary>Snapshot of the live queues, without saving it.</summary>
        public static SavedQueue Capture()
        {
            // The result has no id, name or timestamps and is not added to data.saves.
            return new SavedQueue { entries = CaptureCurrentQueues(out var repeatTiers), repeatTiers = repeatTiers };
        }

        /// <summary>
        /// Clears all live queues and replaces them with the data from <paramref name="save"/>.
        /// Items whose tier is disabled by config are skipped and reported, never thrown away silently.
        /// </summary>
        public static LoadResult Apply(SavedQueue save)
        {
            var result = new LoadResult();
            var validEntries = new List<(PickupIndex pickupIndex, int count)>();

            foreach (var entry in save.entries)
            {
                // For example, 1500 becomes 999, and -2 becomes 0, which is skipped.
                int count = Mathf.Clamp(entry.count, 0, MaxStackCount);
                if (count == 0)
                {
                    continue;
                }

                // An empty pickup string is not looked up; it reaches TryGetTier as
                // PickupIndex.none.
                var pickupIndex = string.IsNullOrEmpty(entry.pickup) ? PickupIndex.none : PickupCatalog.FindPickupIndex(entry.pickup);
                if (!QueueManager.TryGetTier(pickupIndex, out var tier))
                {
                    result.unknownItems += count;
                    continue;
                }
                // A resolved tier with no key in mainQueues is counted as a disabled tier.
                if (!QueueManager.mainQueues.ContainsKey(tier))
                {
                    result.disabledTierItems += count;
                    continue;
                }

                validEntries.Add((pickupIndex, count));
            }

            // A save made of nothing but removed content would otherwise silently wipe the
            // live queue instead of loading. Leave the current queue untouched in that case.
            if (validEntries.Count == 0 && save.entries.Count > 0)
            {
                // A save with no entries at all passes this check and clears the live queues. Only
                // a non-empty save whose entries were all skipped returns here, with its skip
                // counts filled in and the repeat toggles untouched.
                return result;
            }

            // Validation finishes before clearing, so the early return above never leaves the
            // queues half emptied.
            QueueManager.ClearAllQueues();
            foreach (var (pickupIndex, count) in validEntries)
            {
                // loadedItems counts only entries that QueueManager accepted, so it can be lower
                // than the total of the valid entries.
                if (QueueManager.TryEnqueue(pickupIndex, count))
                {
                    result.loadedItems += count;
                }
            }

            // A save with no repeatTiers simply clears repeat toggles.
            QueueManager.queueRepeat.Clear();
            foreach (string tierName in save.repeatTiers ?? new List<string>())
            {
                // One stored name may expand to several tiers, and each of them gets repeat turned
                // on.
                foreach (var tier in ModConfig.ItemTierSet.Deserialize(tierName))
                {
                    QueueManager.queueRepeat[tier] = true;
                }
            }

            // Nothing is logged when every entry was loaded.
            if (result.unknownItems > 0 || result.disabledTierItems > 0)
            {
                Debug.LogWarning($"[CommandQueue] Loaded save '{save.name ?? "(unnamed)"}' partially: {result.unknownItems} unknown item(s), {result.disabledTierItems} item(s) in disabled tiers were skipped.");
            }

            return result;
        }

        /// <summary>
        /// Parses comma-separated code*count pairs. For "A*3, B*0,*2, C*5000", A gets 3, B is
        /// dropped for a non-positive count, "*2" is dropped because its separator is at index 0,
        /// and C is capped at 999. Splitting on the last '*' lets a code itself contain '*'.
        /// </summary>
        private static List<SavedEntry> ParseLegacyQueue(string queueData)
        {
            var entries = new List<SavedEntry>();
            if (string.IsNullOrEmpty(queueData))
            {
                return entries;
            }

            foreach (string pair in queueData.Split(','))
            {
                string trimmed = pair.Trim();
                int separator = trimmed.LastIndexOf('*');
                if (separator <= 0 || !int.TryParse(trimmed.Substring(separator + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int count) || count <= 0)
                {
                    continue;
                }
                entries.Add(new SavedEntry { pickup = trimmed.Substring(0, separator), count = Math.Min(count, MaxStackCount) });
            }
            return entries;
        }

        /// <summary>
        /// Checks slots 1 to 10 in the working directory and in the game root, and only once when
        /// both are the same string. Each readable, non-empty slot becomes a save named after its
        /// number, with no repeat tiers.
        /// </summary>
        private static void ImportLegacySlots()
        {
            string[] searchDirs = new[] { Directory.GetCurrentDirectory(), Paths.GameRootPath }.Distinct().ToArray();
            foreach (string dir in searchDirs)
            {
                for (int i = 1; i <= 10; i++)
                {
                    string path = Path.Combine(dir, $"commandQueueSlot_{i}.save");
                    // A failure on one slot is logged, and the loop moves on to the next one.
                    try
                    {
                        if (!File.Exists(path))
                        {
                            continue;
                        }
                        var entries = ParseLegacyQueue(File.ReadAllText(path).Trim());
                        if (entries.Count == 0)
                        {
                            continue;
                        }
                        data.saves.Add(new SavedQueue
                        {
                            id = NewId(),
                            name = $"Slot {i}",
                            createdAt = Now(),
                            updatedAt = Now(),
                            entries = entries
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning($"[CommandQueue] Could not import {path}: {e.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// One-shot import of what CommandQueueExtended wrote, so anyone migrating off it does
        /// not lose their saves. Its format: one save per line, fields joined by '|', where the
        /// last field is a UTC unix timestamp, the second-to-last is the queue data
        /// ("code*count" pairs joined by ','), and the fields from the second one up to the
        /// queue data form the name (which may itself contain '|').
        /// </summary>
        private static void ImportCommandQueueExtended()
        {
            // The file is read as plain lines of pipe-separated text, not as JSON.
            string path = Path.Combine(Paths.ConfigPath, "commandQueueSaves.json");
            try
            {
                if (!File.Exists(path))
                {
                    return;
                }

                foreach (string line in File.ReadAllLines(path))
                {
                    string[] fields = line.Split('|');
                    // Fewer than four fields cannot hold a leading field, a name, queue data and a
                    // timestamp.
                    if (fields.Length < 4)
                    {
                        continue;
                    }

                    var entries = ParseLegacyQueue(fields[fields.Length - 2]);
                    if (entries.Count == 0)
                    {
                        continue;
                    }

                    // An unparsable timestamp leaves 0, which becomes both createdAt and
                    // updatedAt.
                    long.TryParse(fields[fields.Length - 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var timestamp);
                    // For the line x|My|Name|A*2|T, the five fields give the name "My|Name"
                    // (fields 1 and 2), queue data "A*2" and timestamp T. The first field is not
                    // used.
                    string name = SanitizeName(string.Join("|", fields, 1, fields.Length - 3));

                    data.saves.Add(new SavedQueue
                    {
                        id = NewId(),
                        name = name.Length > 0 ? name : "Imported",
                        createdAt = timestamp,
                        updatedAt = timestamp,
                        entries = entries
                    });
                }
            }
            catch (Exception e)
            {
                // A failure stops the rest of the file from importing, but saves already added
                // from earlier lines stay in data.saves.
                Debug.LogWarning($"[CommandQueue] Could not import CommandQueueExtended saves from {path}: {e.Message}");
            }
        }
    }
}
