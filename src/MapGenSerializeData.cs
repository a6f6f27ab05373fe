/*
 * Writes a map generation snapshot to a file with BinaryFormatter and reads it back; the snapshot
 * holds the generation parameters, the island map state and the island designations. The class
 * implements ISerializable, so GetObjectData and the deserialization constructor must use the same
 * three entry names. Both file methods install a VersionDeserializationBinder, close the stream on
 * success and on failure, and rethrow any exception.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    [Serializable]
    public class MapGenSerializeData : ISerializable
    {
        public MapGenParams.CreationStateAbsolute genParamsState;
        public IslandsMap.State islandsState;
        public MapGenIslandDistributorNew.DesignationsState designationState;

        public MapGenSerializeData() {}

        /// <summary>
        /// Called by the formatter during deserialization; each value is read by the name
        /// GetObjectData stored it under.
        /// </summary>
        public MapGenSerializeData(SerializationInfo info, StreamingContext ctxt)
        {
            genParamsState = (MapGenParams.CreationStateAbsolute)info.GetValue("genParamsState", typeof(MapGenParams.CreationStateAbsolute));
            islandsState = (IslandsMap.State)info.GetValue("islandsState", typeof(IslandsMap.State));
            designationState = (MapGenIslandDistributorNew.DesignationsState) info.GetValue("designationState", typeof(MapGenIslandDistributorNew.DesignationsState));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("genParamsState", genParamsState);
            info.AddValue("islandsState", islandsState);
            info.AddValue("designationState", designationState);
        }
        
        public static void SaveToFile(MapGenParams genParams, IslandsMap.State islands, MapGenIslandDistributorNew.DesignationsState designations, string fileName)
        {
            // FileMode.Create replaces any existing file of that name.
            System.IO.Stream stream = System.IO.File.Open(fileName, System.IO.FileMode.Create);
            try
            {
                var bformatter = new BinaryFormatter();
                bformatter.Binder = new VersionDeserializationBinder();
        
                Debug.Log("Writing island map to disk");
                // Only the parameters are converted, through CreationStateAbsolute; the island
                // state and designations are stored as passed.
                MapGenSerializeData save = new MapGenSerializeData()
                {
                    genParamsState = new MapGenParams.CreationStateAbsolute(genParams),
                    islandsState = islands,
                    designationState = designations
                };
                
                Debug.Log("Saved map biome: " + save.genParamsState.biomeId);
                bformatter.Serialize(stream, save);
                stream.Close();
            }
            catch (Exception)
            {
                stream.Close();
                throw;
            }

        }

        public static MapGenSerializeData LoadFromFile(string fileName)
        {
            // FileMode.Open throws when the file does not exist, before the try block is entered.
            System.IO.Stream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open);
            try
            {
                var bformatter = new BinaryFormatter();
                bformatter.Binder = new VersionDeserializationBinder();
            
                // The cast throws if the stream holds a different root type; the catch block still
                // closes the stream.
                MapGenSerializeData save = (MapGenSerializeData) bformatter.Deserialize(stream);
                stream.Close();
                return save;
            }
            catch (Exception)
            {
                stream.Close();
                throw;
            }
        }
    }
}
