// ProGamesKit: a clock that counts up, or down to 0; it runs only between Start and Stop.
namespace ProGamesKit
{
	public class StopWatch
	{
		bool countDown;
		bool stopped;

		public float CurrentTime { get; private set; }

		public StopWatch(float time, bool countDown, bool stopped)
		{
			CurrentTime = time;
			this.countDown = countDown;
			this.stopped = stopped;
		}

		public void Start() { stopped = false; }
		public void Stop() { stopped = true; }
		public void AddTime(float time) { CurrentTime += time; }

		public void Update(float deltaTime)
		{
			if (!stopped)
			{
				CurrentTime = countDown ? System.Math.Max(0, CurrentTime - deltaTime) : CurrentTime + deltaTime;
			}
		}
	}
}
