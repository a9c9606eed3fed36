/*
 * Holds one application-wide MainWelcomePresenter, built by Lazy on first access and then reused;
 * Lazy's default mode makes that creation thread-safe.
 */
using System;

namespace WelcomeLauncher.Presenters
{
    public static class AllPresenters
    {
        private static readonly Lazy<MainWelcomePresenter> _lazyMainPresenter =
            new Lazy<MainWelcomePresenter>(() => new MainWelcomePresenter());

        public static MainWelcomePresenter MainWelcomePresenter
        {
            get { return _lazyMainPresenter.Value; }
        }
    }
}
