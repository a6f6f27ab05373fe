/*
 * Wraps the whole game state for serialization through ISerializable, saving and loading it under
 * the single "gameState" key.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace RalsaNo
{
    [Serializable()]
    public class SaveData : ISerializable
    {
        public State.GameState gameState;

        //Deserialization constructor.
        public SaveData(SerializationInfo info, StreamingContext ctxt)
        {
            gameState = (State.GameState)info.GetValue("gameState", typeof(State.GameState));
        }

        public SaveData()
        {
        }

        //Serialization function.
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("gameState", gameState);
        }

    }
}
