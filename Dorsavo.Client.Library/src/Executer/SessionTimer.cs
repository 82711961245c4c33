/*
 * Keeps a logged-in session alive with heartbeats on a timer, started at start-up and on each
 * login but not while a debugger is attached. The first tick, one minute in, reads a refresh
 * interval in minutes from configuration and either reschedules the timer to it or, for zero or
 * less, stops it; later ticks send the current user's token only while logged in.
 */
using System.Threading;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Executer;

[assembly: PreExecute(typeof(SessionTimer), ExecutePriority.Low, true)]

namespace Dorsavo.Executer
{
    internal sealed class SessionTimer : IPreExecute
    {
        private bool _isRunning;
        private Timer _timer;
        private static int? _refreshTime = null;

        public SessionTimer() { }

        public void Execute()
        {
            if (!CommonUtils.IsDebegerAttached)
            {
                _isRunning = true;
                _timer = new Timer(TimerCallback, null, 60000, 60000);//全局服务初始化一分钟后开始，每1分钟执行一次
            }
        }

        private void TimerCallback(object state)
        {
            if (!_isRunning) return;

            // The whole tick is wrapped so an exception from configuration or the heartbeat call
            // is dropped instead of escaping on the timer thread.
            try
            {
                if (!_refreshTime.HasValue)
                {
                    _refreshTime = ConfigManager.GetRefreshTime();
                    // Example: a value of 5 gives a due time and period of 5 * 60 * 1000 = 300000
                    // ms; zero or a negative value disposes the timer.
                    if (_refreshTime > 0)
                        _timer.Change(_refreshTime.Value * 60 * 1000, _refreshTime.Value * 60 * 1000);
                    else
                        this.DisposeTimer();
                }
                else if (LoginUserInfo.Current.IsLogin)
                {
                    GlobalService.SendHeartbeat(LoginUserInfo.Current.Token);
                }
            }
            catch { }
        }

        private void DisposeTimer()
        {
            // Cleared first so any tick that starts after this returns at the guard at once.
            _isRunning = false;
            if (_timer != null)
            {
                try
                {
                    _timer.Dispose();
                }
                catch { }
                finally
                {
                    _timer = null;
                }
            }
        }

        public void Dispose()
        {
            this.DisposeTimer();
        }
    }
}
