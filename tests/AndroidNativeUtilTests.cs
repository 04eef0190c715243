/*
 * Checks that RunOnUiThread runs its action before returning and that the activity and its root
 * view are both available.
 */
using XAds.Utils;
using Xunit;

namespace XAds.Tests
{
    public class AndroidNativeUtilTests
    {
        [Fact]
        public void AndroidBridgeReachesTheActivityItsRootViewAndTheUiThread()
        {
            var ran = false;
            AndroidNativeUtil.RunOnUiThread(() => ran = true);
            Assert.True(ran);
            Assert.NotNull(AndroidNativeUtil.activity);
            Assert.NotNull(AndroidNativeUtil.rootView);
        }
    }
}
