/*
 * Describes a camera move, either read from config or built in code. Values left unset are marked
 * with NaN, null or -1.
 */
using Infrastructure;
using UnityEngine;
namespace RalsaNo
{
    public class CameraMoveData
    {
        public WorldPosition destPos;
        public Vector3 angles;
        public bool rotateAroundCenter;
        public float zoom = float.NaN;
        public bool isDelta = false;

        /// <summary>
        /// -1 marks that no transition time was given.
        /// </summary>
        public float transitionTime = -1;

        public CameraMoveData(ConfigEntity config)
        {
            // Read as Vector3 and cast to Vector2, which drops z. The NaN default means no
            // position was given, leaving destPos null.
            Vector2 destPosVec2 = (Vector2) config.GetValueOrDefault<Vector3>("position", new Vector2(float.NaN, float.NaN));
            destPos = destPosVec2.IsNan() ? null : WorldPosition.FromVector2(destPosVec2);
            angles = config.GetValueOrDefault<Vector3>("angles", new Vector3(float.NaN, float.NaN, float.NaN));
            // Defaults to true here, but the code-side constructor leaves it false, as it does
            // isDelta.
            rotateAroundCenter = config.GetValueOrDefault<bool>("rotate-around-center", true);
            zoom = config.GetValueOrDefault<float>("zoom", float.NaN);
            transitionTime = config.GetValueOrDefault<float>("transition-time", -1);
            isDelta = config.GetValueOrDefault<bool>("is-delta", false);
        }

        public CameraMoveData(WorldPosition destPos, Vector3 angles, float zoom, float transitionTime)
        {
            this.destPos = destPos;
            this.angles = angles;
            this.zoom = zoom;
            this.transitionTime = transitionTime;
        }

        public override string ToString()
        {
            MyStringBuilder sb = new MyStringBuilder();
            sb.AddTextNextLine("Pos: " + (string) destPos);
            sb.AddTextNextLine("Angle: " + angles);
            sb.AddTextNextLine("Zoom: " + zoom);
            sb.AddTextNextLine("Transition Time: " + transitionTime);
            return sb.ToString();
        }
    }

}
