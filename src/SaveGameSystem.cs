/*
 * Writes and reads the game's save files in the persistent data directory, and drives manual,
 * quick, automatic and ironman saving. Each file starts with a long that holds the position of a
 * string table. After it come a metadata wrapper, the SaveData holding the GameState, and last the
 * StringCacher table. StringCacher.instance is set for the length of each write or read and
 * cleared afterwards. Loading passes through up to two yes/no prompts before LoadGameInternal
 * adjusts old states and hands the GameState on; autosave and ironman routines share the
 * autoSaving flag so a second one started mid-save skips its write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Infrastructure;
using RalsaNo.State;
using Steamworks;
using UnityEngine;
using Utils = Infrastructure.Utils;

namespace RalsaNo
{
    /// <summary>
    /// Interning table that maps each distinct string to a small integer id, assigned in order of
    /// first request, so repeated strings can be stored once.
    /// </summary>
    [Serializable]
    public class StringCacher
    {
        /// <summary>
        /// Shared table used while a save is written or read; SaveToFile, LoadGameData and
        /// LoadGameDataOld set it before serializing and reset it to null afterwards.
        /// </summary>
        public static StringCacher instance;

        /// <summary>
        /// Reverse lookup, not serialized; OnDeserializedMethod rebuilds it from idToString after
        /// loading.
        /// </summary>
        [NonSerialized] protected Dictionary<string, int> stringToId;
        /// <summary>
        /// Index in this list is the string's id, so entries must never be removed or reordered
        /// once handed out.
        /// </summary>
        protected List<string> idToString;

        public StringCacher()
        {
            stringToId = new Dictionary<string, int>();
            idToString = new List<string>();
        }

        /// <summary>
        /// Returns -1 for null, the existing id for a known string, or appends it; for example the
        /// first three distinct strings get ids 0, 1 and 2, and asking for the first again returns
        /// 0.
        /// </summary>
        public int GetIdForString(string str)
        {
            if (str == null)
                return -1;

            if (stringToId.ContainsKey(str))
                return stringToId[str];

            // The dictionary count equals the list length here, so the new id is the index the
            // string is about to get in idToString.
            var id = stringToId.Count;
            idToString.Add(str);
            stringToId[str] = id;
            return id;
        }

        /// <summary>
        /// Any negative id maps back to null, mirroring the -1 for null; an id past the end of the
        /// list throws from the list indexer.
        /// </summary>
        public string GetStringFromId(int id)
        {
            if (id < 0)
                return null;

            return idToString[id];
        }

        /// <summary>
        /// Restores only the list; the dictionary is left for OnDeserializedMethod to rebuild.
        /// </summary>
        public StringCacher(SerializationInfo info, StreamingContext ctxt)
        {
            idToString = (List<string>) info.GetValue(nameof(idToString), typeof(List<string>));
        }

        /// <summary>
        /// Stores only idToString under its field name, matching what the serialization constructor
        /// reads back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue(nameof(idToString), idToString);
        }

        /// <summary>
        /// Rebuilds stringToId from the loaded list so ids handed out after loading continue from
        /// the list length.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            stringToId = new Dictionary<string, int>(idToString.Count);
            for (var i = 0; i < idToString.Count; i++)
            {
                stringToId[idToString[i]] = i;
            }
        }
    }

    /// <summary>
    /// Owns save and load for one GameState, tracking autosave timing and whether a save coroutine
    /// is currently running.
    /// </summary>
    public class SaveGameSystem
    {
        const string SavegameFilenamePrefix = "Savegame"; // Should not be changed anymore, since otherwise old savegames will be lost
        const string SavegameFilenameExtension = ".game";
        private static readonly string SavegameQuickPrefix = "Savegame_Quick";
        private const string SavegameAutosavePrefix = "Savegame_Auto";
        private const string IronmanNamePrefix = "Savegame_Ironman";
        private GameState gameState;

        /// <summary>
        /// Unscaled time of the last autosave attempt; both the interval check in Simulate and the
        /// minimum-gap check in AutoSave measure from it.
        /// </summary>
        private float lastAutoSave = 0f;

        private float minTimeBetweenAutosaves;
        private float autoSaveInterval;

        /// <summary>
        /// Set while DoAutoSave or IronmanSaveRoutine is writing; a routine that finds it set skips
        /// saving but still runs its callback.
        /// </summary>
        bool autoSaving;

        /// <summary>
        /// When no quicksave exists the path becomes just the directory plus a separator, and
        /// File.Exists returns false for a directory.
        /// </summary>
        public bool HasQuickSave => File.Exists(GetSaveFullPath(GetLatestQuicksave()));
        /// <summary>
        /// Saving is refused while the city map's takeoff manager reports being in the air.
        /// </summary>
        public bool CanSave => !SystemsManager.Instance.MapManager.CityMap.TakeoffManager.IsInAir;

        /// <summary>
        /// Registers the quick save/load keys when an input manager is given and starts the
        /// autosave clock at the current unscaled time, so the first interval autosave waits a full
        /// interval.
        /// </summary>
        public SaveGameSystem(GameState gameState, InputManager inputManager)
        {
            this.gameState = gameState;
            inputManager?.RegisterKeyPressed(KeyId.QuickSave, QuickSave);
            inputManager?.RegisterKeyPressed(KeyId.QuickLoad, QuickLoad);
            lastAutoSave = Time.unscaledTime;

            minTimeBetweenAutosaves = GameConfig.Config.GetValue<float>("config.min-time-between-autosave");
            autoSaveInterval = GameConfig.Config.GetValue<float>("config.autosave-interval");
        }

        /// <summary>
        /// Build number of the last loaded save: taken from its metadata, 0 when the old loader was
        /// used, and -1 after ResetLastBuildNumber.
        /// </summary>
        public static int LastLoadedBuildNumber { get; protected set; }

        public static void ResetLastBuildNumber()
        {
            LastLoadedBuildNumber = -1;
        }

        /// <summary>
        /// For example prefix "Savegame_Auto" and number 3 give "Savegame_Auto3.game".
        /// </summary>
        private static string GetNumberedSaveFileName(string prefix, int number)
        {
            return GetSaveFileName($"{prefix}{number}");
        }

        private static string SavegameDirectory => Application.persistentDataPath;

        /// <summary>
        /// Quicksaves rotate through numbered files chosen by GetNextNumberedSave; ironman mode and
        /// the in-air state show an error instead.
        /// </summary>
        public void QuickSave()
        {
            if (GameUtils.IsIronmanMode)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("general.not-available-ironman"), "error");
                return;
            }

            if (!CanSave)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.cantsave"), "error");
                return;
            }

            var saveData = new SaveData();
            saveData.gameState = gameState;

            var saveFile = GetNextNumberedSave(SavegameQuickPrefix);
            SaveToFile(GetCurrentMetadata(saveFile, TextUtils.GetText("windows.saveload.savename.quicksave")), saveData,
                saveFile);
        }

        /// <summary>
        /// Every early exit still invokes the callback, so callers waiting on it are never left
        /// hanging; the actual autosave write runs in a coroutine and calls it when done.
        /// </summary>
        public void AutoSave(bool ignoreLastSaveTime, Action callback = null)
        {
            if (DebugSettings.Instance.disableAutosave)
            {
                callback?.Invoke();
                return;
            }

            if (!CanSave)
            {
                callback?.Invoke();
                return;
            }

            // A request within the minimum gap is dropped but still moves lastAutoSave forward, so
            // the next interval-driven autosave is pushed a full interval later.
            if (!ignoreLastSaveTime && Time.unscaledTime < lastAutoSave + minTimeBetweenAutosaves)
            {
                lastAutoSave = Time.unscaledTime;
                callback?.Invoke();
                return;
            }

            // In ironman mode the autosave overwrites the single ironman file instead of rotating
            // numbered autosaves.
            if (GameUtils.IsIronmanMode)
            {
                lastAutoSave = Time.unscaledTime;
                IronmanSave(callback);
                return;
            }

            CoroutineRunner.Instance.StartCoroutine(DoAutoSave(callback));
        }

        /// <summary>
        /// Derives the ironman name from the city name once and stores it on the GameState, so
        /// later calls reuse it even if a file with that name appears.
        /// </summary>
        public static string GetOrGenerateIronmanSaveName(GameState gameState)
        {
            if (gameState.ironmanSaveName == null)
            {
                var name = Utils.MakeValidFilename(gameState.cityName);
                // check if name exists already and if so, add a number in parentheses
                while (CheckIronmanSaveExists(name))
                {
                    // Bumps a trailing counter: "Rome" already taken becomes "Rome(1)", and if
                    // that is taken the match on "(1)" turns it into "Rome(2)".
                    var regex = new Regex(@"\((\d+)\)$");
                    var match = regex.Match(name);
                    if (match.Success)
                    {
                        var num = int.Parse(match.Groups[1].Value);
                        num++;
                        name = regex.Replace(name, $"({num})");
                    }
                    else
                    {
                        name += "(1)";
                    }
                }

                Debug.Log("Setting ironman save to: " + name);

                gameState.ironmanSaveName = name;
            }

            return gameState.ironmanSaveName;
        }

        /// <summary>
        /// Runs IronmanSaveRoutine as a coroutine, so the write happens on a later frame and the
        /// callback fires after it.
        /// </summary>
        public void IronmanSave(Action callback)
        {
            CoroutineRunner.Instance.StartCoroutine(IronmanSaveRoutine(callback));
        }

        /// <summary>
        /// Builds the same file name IronmanSaveRoutine writes, "Savegame_Ironman_" plus the name,
        /// passed through MakeValidFilename and given the extension.
        /// </summary>
        public static bool CheckIronmanSaveExists(string ironmanSaveName)
        {
            return CheckSaveExists(GetFileNameFromSaveName($"{IronmanNamePrefix}_{Utils.MakeValidFilename(ironmanSaveName)}"));
        }

        public static bool CheckSaveExists(string filename)
        {
            return File.Exists(GetSaveFullPath(filename));
        }

        /// <summary>
        /// Generates and stores an ironman name if none exists yet; any failure, such as the file
        /// already being gone, is only logged.
        /// </summary>
        public void DeleteIronman()
        {
            try
            {
                var saveName = GetOrGenerateIronmanSaveName(gameState);
                var saveFile = $"{IronmanNamePrefix}_{saveName}";
                DeleteGame(GetFileNameFromSaveName(saveFile));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Loads whichever quicksave file was written most recently, regardless of its number.
        /// </summary>
        public static void QuickLoad()
        {
            if (GameUtils.IsIronmanMode)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("general.not-available-ironman"), "error");
                return;
            }

            LoadGame(GetLatestQuicksave());
        }

        /// <summary>
        /// Builds fresh metadata for a save about to be written, filled from the current game
        /// through UpdateMetadata.
        /// </summary>
        public static SaveGameMetadata GetCurrentMetadata(string fileName, string name)
        {
            var metadata = new SaveGameMetadata()
            {
                fileName = fileName,
                name = name
            };
            UpdateMetadata(metadata);
            return metadata;
        }

        /// <summary>
        /// Captures a preview screenshot, the current time, build number, play time, ironman flag
        /// and active mods into the given metadata, overwriting earlier values.
        /// </summary>
        public static void UpdateMetadata(SaveGameMetadata metadata)
        {
            metadata.screenshot = GameUtils.TakeSavePreviewScreenshot();

            metadata.date = DateTime.Now;

            metadata.buildNum = GameConfig.VersionBuildNumber;

            metadata.playTime = SystemsManager.Instance?.TimeManager?.GameTime ?? 0f;

            metadata.ironman = GameUtils.IsIronmanMode;

            metadata.activeMods = GameConfig.ModUtilsInstance.ActiveModTitles;
            
            var cityName = "Unknown City";
            var tribeName = "Unknown Tribe";
            var workerCount = 0;
            // Without a running SystemsManager the description falls back to placeholder city and
            // tribe names and zero workers.
            if (SystemsManager.Instance != null)
            {
                cityName = GameUtils.CityName;
                tribeName = SystemsManager.Instance.Tribe.Name;
                workerCount = GameUtils.GetSharedItemCount("worker");
            }

            metadata.desc = TextUtils.GetText("windows.saveload.save-desc-format", cityName, workerCount, tribeName);
        }

        /// <summary>
        /// Writes to the file name already set in the metadata, replacing any file of that name.
        /// </summary>
        public void SaveGame(SaveGameMetadata saveMetadata)
        {
            if (!CanSave)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.cantsave"), "error");
                return;
            }

            var saveData = new SaveData();
            saveData.gameState = gameState;

            SaveToFile(saveMetadata, saveData, saveMetadata.fileName);
        }

        /// <summary>
        /// Reads only the metadata first; a save older than the configured recommended build
        /// prompts the player and loads only on "yes", otherwise it goes straight to the mod check.
        /// </summary>
        public static void LoadGame(string fileName)
        {
            var metadata = GetSaveMetadata(fileName);

            // Metadata without a mod list is treated as no mods, so the unordered comparison in
            // LoadGameCheckingMods has a list to compare.
            if (metadata.activeMods == null)
                metadata.activeMods = new string[]{};

            if (metadata.buildNum < GameConfig.Config.GetValue<int>("config.recommended-version"))
            {
                PanelManagerScript.OpenYesNoWindow("below-recommended-version", yesNo =>
                {
                    if (yesNo)
                    {
                        LoadGameCheckingMods(fileName, metadata, true);
                    }
                }).SetLinkHandling(new Dictionary<string, Action>
                {
                    {
                        "old-version", () =>
                        {
                            Application.OpenURL(
                                "https://www.studio.example/patchnotes/play-old-version.html");
                        }
                    }
                });
                return;
            }

            LoadGameCheckingMods(fileName, metadata, false);
        }

        /// <summary>
        /// Compares saved and active mod titles ignoring order; a mismatch asks for confirmation
        /// and loading only continues on "yes".
        /// </summary>
        private static void LoadGameCheckingMods(string fileName, SaveGameMetadata metadata, bool incompatibleSave)
        {
            if (!Utils.AreListsEqualUnordered(metadata.activeMods.ToList(),
                    GameConfig.ModUtilsInstance.ActiveModTitles.ToList()))
            {
                PanelManagerScript.OpenYesNoWindow("different-mods", yesNo =>
                {
                    if (yesNo)
                    {
                        LoadGameInternal(fileName, metadata, true, incompatibleSave);
                    }
                });
                return;
            }

            LoadGameInternal(fileName, metadata, false, incompatibleSave);
        }

        /// <summary>
        /// The two flags record on the loaded GameState that the player accepted a build or mod
        /// mismatch.
        /// </summary>
        private static void LoadGameInternal(string fileName, SaveGameMetadata metadata, bool incompatibleModFlag,
            bool incompatibleSaveFlag)
        {
            var data = LoadGameData(fileName);
            if (incompatibleModFlag)
                data.gameState.incompatibleModFlag = true;
            if (incompatibleSaveFlag)
                data.gameState.incompatibleSaveFlag = true;

            // Saves from builds below 521 have a passive-income component state added from config
            // to every command center and importer object.
            if (metadata.buildNum < 521)
            {
                Debug.Log("Loading EA save - adjusting state");

                var typeIdsManager = new TypeIdsManager(data.gameState.typeIdsManagerState);

                foreach (var stateObj in data.gameState.mapManagerState.cityMap.objectsManager.objectStates.Values)
                {
                    if (!(stateObj is MapObjectState state))
                    {
                        Utils.LogException($"Objects manager has a state that is not a MapObjectState but {stateObj.GetType().Name}");
                        continue;
                    }
                    // Type ids in the save are translated back to keys with a TypeIdsManager built
                    // from the saved id table, not the current one.
                    var key = typeIdsManager.GetKey<MapObjectType>(state.typeId);

                    if (key == "commandcenter" || key == "importer")
                    {
                        var incomeState = TypeBase.CreateComponentStateFromConfig(GameConfig.Config.GetChild("mapobjects.entity." + key + ".instancecomponents.passiveincome", false));

                        if (incomeState != null)
                        {
                            state.AddComponentState(incomeState);
                            Debug.Log("Adjusted object of type " + key);
                        }
                    }
                }
            }

            // Config is reset before the loaded state is handed to GameStarterScript.
            GameConfig.ResetConfig(null);

            GameStarterScript.LoadGame(data.gameState);
        }

        /// <summary>
        /// Lists every ".game" file, newest write first; files whose metadata cannot be read are
        /// skipped without notice.
        /// </summary>
        public static List<SaveGameMetadata> GetAllMetadatas()
        {
            var list = new List<SaveGameMetadata>();
            var directory = new DirectoryInfo(SavegameDirectory);
            var files = directory.GetFiles().Where(x => x.FullName.EndsWith(SavegameFilenameExtension))
                .OrderByDescending(x => x.LastWriteTime);
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file.Name);
                try
                {
                    var metadata = GetSaveMetadata(fileName);
                    metadata.fileName = fileName;

                    // A save with no stored name is shown under its file name.
                    if (String.IsNullOrEmpty(metadata.name))
                    {
                        metadata.name = fileName;
                    }

                    list.Add(metadata);
                }
                catch (Exception)
                {
                }
            }

            return list;
        }

        public static void DeleteGame(string fileName)
        {
            File.Delete(GetSaveFullPath(fileName));
        }

        /// <summary>
        /// For example "My City" becomes MakeValidFilename("My City") plus ".game".
        /// </summary>
        public static string GetFileNameFromSaveName(string saveName)
        {
            return GetSaveFileName($"{Utils.MakeValidFilename(saveName)}");
        }

        /// <summary>
        /// Picks the file for a rotating save slot: with quicksaves "Savegame_Quick1" to "3"
        /// present and maxFiles 5, it returns "Savegame_Quick4.game"; with five or more matching
        /// files it reuses the one written least recently.
        /// </summary>
        public static string GetNextNumberedSave(string prefix, int maxFiles = 5)
        {
            var files = new DirectoryInfo(SavegameDirectory).GetFiles()
                .Where(x => x.Name.StartsWith(prefix) && x.Name.EndsWith(SavegameFilenameExtension))
                .OrderBy(x => x.LastWriteTime)
                .ToList();

            // With no matching files the fallback is slot 1.
            var oldestSave = files.FirstOrDefault()?.Name ?? GetNumberedSaveFileName(prefix, 1);
            if (files.Count >= maxFiles)
            {
                return oldestSave;
            }

            // Takes the lowest free number, so a gap left by a deleted file is refilled before
            // higher numbers.
            for (int i = 1; i <= maxFiles; i++)
            {
                var possibleFile = GetNumberedSaveFileName(prefix, i);
                if (!File.Exists(GetSaveFullPath(possibleFile)))
                {
                    return possibleFile;
                }
            }

            return oldestSave;
        }

        /// <summary>
        /// Returns the newest quicksave's file name, or null when none exists.
        /// </summary>
        public static String GetLatestQuicksave()
        {
            var files = new DirectoryInfo(SavegameDirectory).GetFiles()
                .Where(x => x.Name.StartsWith(SavegameQuickPrefix) && x.Name.EndsWith(SavegameFilenameExtension))
                .OrderByDescending(x => x.LastWriteTime)
                .ToList();

            return files.FirstOrDefault()?.Name;
        }

        /// <summary>
        /// Shows the saving panel and yields one frame so it appears before the write, which runs
        /// on the next frame and blocks it.
        /// </summary>
        IEnumerator DoAutoSave(Action callback)
        {
            if (!autoSaving)
            {
                autoSaving = true;
                SystemsManager.Instance.savingMessagePanel.gameObject.SetActive(true);
                yield return null;

                try
                {
                    var saveData = new SaveData();
                    saveData.gameState = gameState;

                    var saveFile = GetNextNumberedSave(SavegameAutosavePrefix);
                    SaveToFile(
                        GetCurrentMetadata(saveFile, TextUtils.GetText("windows.saveload.savename.autosave")), saveData,
                        saveFile);
                    // Only a successful write moves lastAutoSave; a failure is logged and the
                    // panel is still hidden.
                    lastAutoSave = Time.unscaledTime;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                SystemsManager.Instance.savingMessagePanel.gameObject.SetActive(false);
                autoSaving = false;
            }

            callback?.Invoke();
        }

        /// <summary>
        /// Replaces the single ironman file while keeping the previous one as a backup until the
        /// new write succeeds.
        /// </summary>
        IEnumerator IronmanSaveRoutine(Action callback)
        {
            if (!autoSaving)
            {
                autoSaving = true;
                SystemsManager.Instance.savingMessagePanel.gameObject.SetActive(true);
                yield return null;

                try
                {
                    var saveName = GetOrGenerateIronmanSaveName(gameState);

                    var filename = GetFileNameFromSaveName($"{IronmanNamePrefix}_{saveName}");

                    // Stays null when no earlier save exists, so nothing is deleted after writing.
                    string backupFilePath = null;

                    if (CheckIronmanSaveExists(saveName))
                    {
                        backupFilePath = GetSaveFullPath($"Bak_{filename}");

                        // A leftover "Bak_" file from an earlier failed save is moved into the
                        // first free slot from "Bak0_" to "Bak4_"; if all five exist, "Bak4_" is
                        // overwritten.
                        if (File.Exists(backupFilePath))
                        {
                            Debug.LogError("Found existing backup file: " + backupFilePath);

                            var basepath = backupFilePath;

                            for (int i = 0; i < 5; i++)
                            {
                                backupFilePath = GetSaveFullPath($"Bak{i}_{filename}");
                                if (!File.Exists(backupFilePath))
                                    break;
                            }

                            if (File.Exists(backupFilePath))
                                File.Delete(backupFilePath);
                            File.Move(basepath, backupFilePath);
                            // Path goes back to "Bak_" so the current save can be moved there
                            // next.
                            backupFilePath = basepath;
                        }

                        Debug.Log("Renaming old save to " + backupFilePath);
                        // The previous save now lives only under the backup name until the new
                        // file is written.
                        File.Move(GetSaveFullPath(filename), backupFilePath);
                    }

                    var saveData = new SaveData();
                    saveData.gameState = gameState;

                    SaveToFile(GetCurrentMetadata(filename, saveName), saveData, filename);

                    // The backup is deleted only after SaveToFile returns; if it throws, the
                    // exception is logged and the backup stays on disk.
                    if (!String.IsNullOrEmpty(backupFilePath))
                    {
                        Debug.Log("Save successful, deleting old save");
                        File.Delete(backupFilePath);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                SystemsManager.Instance.savingMessagePanel.gameObject.SetActive(false);
                autoSaving = false;
            }

            callback?.Invoke();
        }

        /// <summary>
        /// Triggers an autosave once a full autosave interval of unscaled time has passed since
        /// lastAutoSave.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (Time.unscaledTime >= lastAutoSave + autoSaveInterval)
            {
                AutoSave(false, null);
            }
        }

        private static string GetSaveFileName(string filePrefix)
        {
            return $"{filePrefix}{SavegameFilenameExtension}";
        }

        /// <summary>
        /// Joins the persistent data directory and file name with the platform separator.
        /// </summary>
        private static string GetSaveFullPath(string fileName)
        {
            return $"{SavegameDirectory}{Path.DirectorySeparatorChar}{fileName}";
        }

        /// <summary>
        /// Writes header, metadata wrapper, SaveData and string table in that order into a new or
        /// truncated file; on any exception the file is closed, the shared cacher cleared and the
        /// exception rethrown.
        /// </summary>
        private void SaveToFile(SaveGameMetadata metadata, SaveData data, string fileName)
        {
            // Subscribers get a chance to update state before it is serialized.
            SystemsManager.Instance?.PubsubManager?.DispatchBeforeSavingGame();

            var file = File.Open(GetSaveFullPath(fileName), FileMode.Create);
            {
                try
                {
                    // Leaves room for the long that will later hold the string table's position.
                    file.Seek(sizeof(long), 0);

                    // We are writing the metadata and data with a string
                    // cache shared between them, so we don't write the
                    // same string for every writer
                    StringCacher.instance = new StringCacher();
                    var formatter = new BinaryFormatter
                        {Binder = new VersionDeserializationBinder()};

                    Debug.Log($"Writing to disk");

                    formatter.Serialize(file, new SaveGameMetadataSerializer {metadata = metadata});
                    formatter.Serialize(file, data);

                    // The table is written after everything that uses it, so its offset is known
                    // only now.
                    var cachePosition = file.Position;
                    formatter.Serialize(file, StringCacher.instance);

                    // Fills the reserved header with that offset, using BitConverter's machine
                    // byte order, which the loaders read back the same way.
                    file.Seek(0, 0);
                    var pos = BitConverter.GetBytes(cachePosition);
                    file.Write(pos, 0, sizeof(long));

                    file.Close();
                    StringCacher.instance = null;

                    if (SystemsManager.Instance != null)
                    {
                        // Recorded only after the file has been closed successfully.
                        SystemsManager.Instance.lastGameTimeOnSave = Time.realtimeSinceStartup;
                    }
                }
                catch (Exception)
                {
                    file.Close();
                    StringCacher.instance = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads files laid out as header, SaveData and string table with no metadata wrapper; used
        /// only when LoadGameData fails to read metadata.
        /// </summary>
        private static SaveData LoadGameDataOld(string fileName)
        {
            var file = File.Open(GetSaveFullPath(fileName), FileMode.Open);
            {
                try
                {
                    var formatter = new BinaryFormatter
                        {Binder = new VersionDeserializationBinder()};

                    Debug.Log($"Loading game old");

                    
                    // Zero marks the save as coming from the loader without metadata.
                    LastLoadedBuildNumber = 0;

                    // We are loading the data and the metadata with a string
                    // cache that is at the end of the data stream.
                    var buffer = new byte[sizeof(long)];
                    file.Read(buffer, 0, sizeof(long));
                    var cachePos = BitConverter.ToInt64(buffer, 0);
                    // The string table is read before the data so StringCacher.instance is set
                    // while the SaveData is deserialized.
                    file.Seek(cachePos, 0);
                    StringCacher.instance = (StringCacher) formatter.Deserialize(file);
                    file.Seek(sizeof(long), 0);
                    var data = formatter.Deserialize(file) as SaveData;
                    StringCacher.instance = null;
                    file.Close();

                    return data;
                }
                catch (Exception)
                {
                    file.Close();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads only the metadata wrapper that follows the header; the string table is not loaded
        /// and StringCacher.instance is left untouched.
        /// </summary>
        private static SaveGameMetadata GetSaveMetadata(string fileName)
        {
            var file = File.Open(GetSaveFullPath(fileName), FileMode.Open);
            {
                try
                {
                    var formatter = new BinaryFormatter
                        {Binder = new VersionDeserializationBinder()};
                    
                    // metadata is the first thing
                    file.Seek(sizeof(long), 0);
                    var metadata = ((SaveGameMetadataSerializer) formatter.Deserialize(file)).metadata;

                    file.Close();
                    
                    return metadata;
                }
                catch (Exception)
                {
                    file.Close();
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads the string table first, then the metadata for its build number, then the SaveData,
        /// all from the same open file.
        /// </summary>
        private static SaveData LoadGameData(string fileName)
        {
            var file = File.Open(GetSaveFullPath(fileName), FileMode.Open);
            {
                try
                {
                    var formatter = new BinaryFormatter
                        {Binder = new VersionDeserializationBinder()};

                    Debug.Log($"Loading game");

                    // We are loading the data and the metadata with a string
                    // cache that is at the end of the data stream.
                    var buffer = new byte[sizeof(long)];
                    file.Read(buffer, 0, sizeof(long));
                    var cachePos = BitConverter.ToInt64(buffer, 0);
                    file.Seek(cachePos, 0);

                    StringCacher.instance = (StringCacher) formatter.Deserialize(file);
                    file.Seek(sizeof(long), 0);
                    try
                    {
                        // Failing to read metadata here is taken as the older layout: the file is
                        // closed and reopened by LoadGameDataOld, whose result is returned.
                        LastLoadedBuildNumber = ((SaveGameMetadataSerializer)formatter.Deserialize(file)).metadata.buildNum;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        file.Close();
                        return LoadGameDataOld(fileName);
                    }
                    // The stream is now positioned just after the metadata, where SaveToFile wrote
                    // the SaveData.
                    var data = (SaveData) formatter.Deserialize(file);
                    StringCacher.instance = null;
                    file.Close();

                    return data;
                }
                catch (Exception)
                {
                    file.Close();
                    throw;
                }
            }
        }
    }
}
