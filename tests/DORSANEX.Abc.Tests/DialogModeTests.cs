/*
 * Exercises the period and project-group dialogs in each mode without a database, reaching their
 * private members through reflection. Build makes the form, overwrites m_FormMode and runs the
 * named setup methods in order. Call invokes private methods and Get reads private control fields.
 * The OK test tells which layer a save entered from the stack trace of its failing database call.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using DORSANEX.AbcModel;
using DORSANEX.AbcWin;
using DORSANEX.CommonLibrary;
using Xunit;

namespace DORSANEX.Abc.Tests
{
    /// <summary>
    /// The dialogs read their record in the constructor for every mode they handle; Add is a mode
    /// they leave alone, so they are built in Add and then put through one mode's setup, as the
    /// constructor would after its database read.
    /// </summary>
    public class DialogModeTests
    {
        static T Build<T>(FormMode mode, params string[] setup) where T : Form
        {
            T form = (T)Activator.CreateInstance(typeof(T), FormMode.Add, null);
            // A missing m_FormMode field makes GetField return null and SetValue throw, so
            // renaming that field breaks every test here.
            typeof(T).GetField("m_FormMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, mode);
            // Each setup name must be a private instance method with no parameters, since Call
            // passes no arguments.
            foreach (string step in setup) Call(form, step);
            return form;
        }

        static object Call(Form form, string method, params object[] args)
        {
            // Invoke wraps whatever the method throws in TargetInvocationException. Rethrowing the
            // inner exception through ExceptionDispatchInfo keeps its type and original stack
            // trace for the assertions. The bare throw after it only satisfies the compiler.
            try { return form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args); }
            catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        static C Get<C>(Form form, string field) where C : Control
        {
            return (C)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void View_shows_the_period_read_only_without_save_and_Delete_locks_every_field()
        {
            using (FormABCDoreMali view = Build<FormABCDoreMali>(FormMode.View, "ViewInitForm"))
            {
                // The form is shown because a control reports Visible as true only while it and
                // its parents are visible; without this the btnOk checks could not tell hidden
                // from shown.
                view.Show();
                foreach (string f in new[] { "txtCode", "txtName", "txtFromDate", "txtToDate", "chkIsActive", "chkIsJari" })
                    Assert.False(Get<Control>(view, f).Enabled, f);
                Assert.False(Get<Button>(view, "btnOk").Visible);
                // The handler is invoked directly with null sender and arguments; in View mode it
                // must leave DialogResult at None.
                Call(view, "btnOk_Click", null, null);
                Assert.Equal(DialogResult.None, view.DialogResult);
            }

            using (FormABCDoreMali delete = Build<FormABCDoreMali>(FormMode.Delete, "DeleteInitForm"))
            {
                delete.Show();
                foreach (string f in new[] { "txtCode", "txtName", "txtFromDate", "txtToDate", "chkIsActive", "chkIsJari" })
                    Assert.False(Get<Control>(delete, f).Enabled, f);
                Assert.True(Get<Button>(delete, "btnOk").Visible);
                Assert.Equal("حذف", Get<Button>(delete, "btnOk").Text);
            }
        }

        [Fact]
        public void Project_group_View_and_Delete_lock_code_and_name()
        {
            using (FormABCProjectGroup view = Build<FormABCProjectGroup>(FormMode.View, "ViewInitForm"))
            {
                Assert.False(Get<TextBox>(view, "txtCode").Enabled);
                Assert.False(Get<TextBox>(view, "txtName").Enabled);
            }
            using (FormABCProjectGroup delete = Build<FormABCProjectGroup>(FormMode.Delete, "DeleteInitForm"))
            {
                Assert.False(Get<TextBox>(delete, "txtCode").Enabled);
                Assert.False(Get<TextBox>(delete, "txtName").Enabled);
                // Delete locks code and name but leaves txtDoreCode enabled.
                Assert.True(Get<TextBox>(delete, "txtDoreCode").Enabled);
                Assert.Equal("حذف", Get<Button>(delete, "btnOk").Text);
            }
        }

        /// <summary>
        /// OK runs as far as its first database call, which fails here; the call stack tells which
        /// layer it went through.
        /// </summary>
        [Theory]
        [InlineData(typeof(FormABCDoreMali), FormMode.Insert, "DORSANEX.AbcBusiness.ABCDoreMaliBLL.Insert")]
        [InlineData(typeof(FormABCDoreMali), FormMode.Update, "DORSANEX.AbcBusiness.ABCDoreMaliBLL.Update")]
        [InlineData(typeof(FormABCDoreMali), FormMode.Delete, "DORSANEX.AbcData.ABCDoreMaliDAL.Delete")]
        [InlineData(typeof(FormABCProjectGroup), FormMode.Insert, "DORSANEX.AbcBusiness.ABCProjectGroupBLL.Insert")]
        [InlineData(typeof(FormABCProjectGroup), FormMode.Update, "DORSANEX.AbcBusiness.ABCProjectGroupBLL.Update")]
        [InlineData(typeof(FormABCProjectGroup), FormMode.Delete, "DORSANEX.AbcData.ABCProjectGroupDAL.Delete")]
        public void Ok_saves_through_the_business_layer_and_deletes_through_the_DAL(Type dialog, FormMode mode, string frame)
        {
            // Build is private and generic, so it is looked up by name and closed over the dialog
            // type from the test data.
            MethodInfo build = typeof(DialogModeTests).GetMethod("Build", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(dialog);
            // An empty setup list sets only the mode, so no mode setup runs before OK.
            using (Form form = (Form)build.Invoke(null, new object[] { mode, new string[0] }))
            {
                object record = dialog == typeof(FormABCDoreMali) ? (object)new ABCDoreMaliModel() : new ABCProjectGroupModel();
                // Each dialog has only one of these two fields; the null-conditional skips the
                // other instead of throwing.
                dialog.GetField("m_CurrentDoreMali", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(form, record);
                dialog.GetField("m_CurrentCBGroup", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(form, record);
                if (dialog == typeof(FormABCProjectGroup)) Get<TextBox>(form, "txtDoreCode").Tag = Guid.NewGuid();
                Get<TextBox>(form, "txtCode").Text = "7";
                Get<TextBox>(form, "txtName").Text = "دوره";

                Exception ex = Assert.ThrowsAny<InvalidOperationException>(() => Call(form, "btnOk_Click", null, null));

                Assert.Contains(frame, ex.StackTrace);
                // The trace must skip AbcBusiness exactly in Delete mode: Insert and Update pass
                // through the business layer, while Delete goes straight to the data layer.
                Assert.Equal(mode == FormMode.Delete, !ex.StackTrace.Contains("AbcBusiness"));
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }
    }
}
