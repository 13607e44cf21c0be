/*
 * Provides the application's message boxes and its own exception types. Every box is owned by the
 * currently active form and, unless a caption is passed, is titled with the product name.
 * GetErrorMessage shows only the message for the application's expected errors and the full
 * exception text for anything else. The confirm helpers turn the user's choice into a bool.
 */
using System;
using System.Windows.Forms;
using Britero;
using Britero.Lib;
using XPod.Core;

namespace XPod.GUI
{
    /// <summary>
    /// エラー処理です。
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Read once, when the type is initialized.
        /// </summary>
        public static readonly string APP_NAME = Application.ProductName;

        private Common()
        {
        }

        public static string GetErrorMessage(Exception e)
        {
            // AppArgumentException derives from AppInvalidOperationException, so argument errors
            // also show only their message; any other exception shows ToString(), including its
            // stack trace and inner exceptions.
            if (e is XPodInvalidOperationException ||
                e is AppInvalidOperationException)
            {
                return e.Message;
            }
            else
            {
                return e.ToString();
            }
        }

        public static void Error(Exception e)
        {
            Error(GetErrorMessage(e));
        }

        public static void Error(string message)
        {
            // Form.ActiveForm is null when no form of the application is active, and the box then
            // has no owner.
            MessageBox.Show(Form.ActiveForm, message, APP_NAME,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void Info(string message)
        {
            MessageBox.Show(Form.ActiveForm, message, APP_NAME,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static bool Confirm(string message)
        {
            return Confirm(message, APP_NAME);
        }

        public static bool Confirm(string message, string caption)
        {
            // Returns true only for OK; Cancel or closing the box gives false.
            return MessageBox.Show(Form.ActiveForm, message, caption,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
        }

        public static bool ConfirmWarning(string message)
        {
            return ConfirmWarning(message, APP_NAME);
        }

        public static bool ConfirmWarning(string message, string caption)
        {
            // The second button (Cancel) is the default, so pressing Enter declines and the action
            // needs an explicit OK.
            return MessageBox.Show(Form.ActiveForm, message, caption,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, 
                MessageBoxDefaultButton.Button2) == DialogResult.OK;
        }
    }

    /// <summary>
    /// アプリの操作が不正なことを表します。
    /// </summary>
    public class AppInvalidOperationException : System.ApplicationException
    {
        public AppInvalidOperationException(string message) : base(message)
        {
        }

        public AppInvalidOperationException(string message, Exception e) : base(message, e)
        {
        }
    }

    /// <summary>
    /// アプリに不正な引数が渡されたことを表します。
    /// </summary>
    public class AppArgumentException : AppInvalidOperationException
    {
        /// <summary>
        /// Because this type derives from AppInvalidOperationException, a catch for the base type
        /// also catches argument errors.
        /// </summary>
        public AppArgumentException(string message) : base(message)
        {
        }

        public AppArgumentException(string message, Exception e) : base(message, e)
        {
        }
    }
}
