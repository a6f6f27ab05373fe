/*
 * Describes a save file through metadata such as screenshot, name, build number, play time and
 * ironman flag, with SaveGameMetadataSerializer writing it under the "metadata" key. fileName and
 * key are NonSerialized, so they are not saved and have to be set again after loading.
 * IsCompatible accepts builds at or above the minimum savegame version; for example build 120
 * passes against a minimum of 100.
 */
using Infrastructure;
using System;
using System.Runtime.Serialization;

namespace RalsaNo
{

    [Serializable()]
    public class SaveGameMetadataSerializer : ISerializable
    {
        public SaveGameMetadata metadata;

        //Deserialization constructor.
        public SaveGameMetadataSerializer(SerializationInfo info, StreamingContext ctxt)
        {
            metadata = (SaveGameMetadata)info.GetValue("metadata", typeof(SaveGameMetadata));
        }

        public SaveGameMetadataSerializer()
        {
        }

        //Serialization function.
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("metadata", metadata);
        }
    }

    [Serializable()]
    public class SaveGameMetadata : IIdentifiable
    {
        public byte[] screenshot;
        public string name;
        public string desc;
        public int buildNum;
        public float playTime;
        public DateTime date;
        public bool ironman;
        public string[] activeMods;

        [NonSerialized]
        public string fileName;
        [NonSerialized]
        public string key;

        public string Key { get { return key; } }

        public SaveGameMetadata()
        {
            key = Guid.Empty.ToString();
        }

        public bool IsCompatible()
        {
            return buildNum >= GameConfig.MinSavegameVersion;
        }
    }
}
