using System;
using DORSANEX.AbcWin;
using Xunit;

namespace DORSANEX.Abc.Tests
{
    public class OpenerTests
    {
        /// <summary>
        /// The windows the main window opens lay out their grids and images, then read their list;
        /// that read is the first database call, which fails here.
        /// </summary>
        [Theory]
        [InlineData(typeof(FormCalculateTashimCost), "DORSANEX.AbcData.ABCDoreMaliDAL.SelectAll")]
        [InlineData(typeof(FormABCDoreMaliList), "DORSANEX.AbcData.ABCDoreMaliDAL.SelectAll")]
        [InlineData(typeof(FormABCProjectGroupList), "DORSANEX.AbcData.ABCDoreMaliDAL.SelectJariActive")]
        public void Opening_runs_the_window_setup_up_to_its_list_read(Type window, string frame)
        {
            Exception ex = Assert.Throws<System.Reflection.TargetInvocationException>(() => Activator.CreateInstance(window)).InnerException;

            Assert.IsType<InvalidOperationException>(ex);
            Assert.Contains(frame, ex.StackTrace);
            Assert.Contains(window.FullName + "..ctor", ex.StackTrace);
        }
    }
}
