namespace Infrastructure
{
	/// <summary>
	/// A value per step (e.g. per level) read from config: "start" at step 1, growing by "step" at
	/// each further step, the growth itself multiplied by "step-growth" (default 1) each time, up to
	/// "last-step".
	/// </summary>
	public class StepGrowingValue
	{
		public float start;
		public float step;
		public float stepGrowth;

		public int LastStep { get; }

		public StepGrowingValue(ConfigEntity config)
		{
			start = config.GetValue<float>("start");
			step = config.GetValueOrDefault<float>("step", 0f);
			stepGrowth = config.GetValueOrDefault<float>("step-growth", 1f);
			LastStep = config.GetValueOrDefault<int>("last-step", int.MaxValue);
		}

		public float GetValue(int stepNum)
		{
			float value = start, add = step;
			for (int i = 1; i < stepNum; i++)
			{
				value += add;
				add *= stepGrowth;
			}
			return value;
		}
	}
}
