using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrariRen.Licensing;
using BrariRen.Web.Extenders;
using Microsoft.Win32;
using Xunit;

// The registry entry and the dialogs are shared by the whole process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrariRen.Tests
{
    /// <summary>
    /// Answers each modal dialog on the UI thread, as a user would, and records what it said.
    /// An answer fills the dialog's text box and clicks OK; a null answer clicks Cancel.
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private readonly Queue<string> m_answers;
        private readonly List<Form> m_answered = new List<Form>();
        public readonly List<string> Texts = new List<string>();

        public DialogAnswerer(params string[] answers)
        {
            this.m_answers = new Queue<string>(answers);
            Application.Idle += this.OnIdle;
        }

        public string All
        {
            get { return string.Join("\n", this.Texts.ToArray()); }
        }

        private void OnIdle(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (!form.Modal || !form.Visible || this.m_answered.Contains(form))
                    continue;
                this.m_answered.Add(form);
                string text = form.Text;
                TextBox box = null;
                foreach (Control control in form.Controls)
                {
                    if (control is RichTextBox)
                        text += "|" + control.Text;
                    else if (control is TextBox)
                        box = (TextBox)control;
                }
                this.Texts.Add(text);
                string answer = box != null && this.m_answers.Count > 0 ? this.m_answers.Dequeue() : "";
                if (box != null)
                    box.Text = answer;
                foreach (Control control in form.Controls)
                {
                    if (control is Button && control.Text == (answer == null ? "Cancel" : "OK"))
                        ((Button)control).PerformClick();
                }
                return;
            }
        }

        public void Dispose()
        {
            Application.Idle -= this.OnIdle;
        }
    }

    /// <summary>
    /// The mailing-list stand-in of stubs/, started once in this process on the port that
    /// http_proxy names, with a list file of its own.
    /// </summary>
    internal static class MailListSite
    {
        public static readonly string ListFile = System.IO.Path.GetTempFileName();

        static MailListSite()
        {
            string port = new Uri(Environment.GetEnvironmentVariable("http_proxy")).Port.ToString();
            Thread server = new Thread(() => Assembly.Load("MailListStub").EntryPoint.Invoke(null, new object[] { new string[] { port, ListFile } }));
            server.IsBackground = true;
            server.Start();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(ListFile);
            Thread.Sleep(1000);
        }

        public static string List
        {
            get { return File.ReadAllText(ListFile); }
        }
    }

    /// <summary>
    /// Keeps the licence entry as the test found it, and reaches it through the provider's own
    /// members, so that none of its hidden values is spelled out here.
    /// </summary>
    public abstract class LicenceEntryTest : IDisposable
    {
        private readonly ELNEROWebLicenseProvider m_provider = new ELNEROWebLicenseProvider();
        private readonly object m_saved;
        private readonly LicenseContext m_savedContext = LicenseManager.CurrentContext;

        /// <summary>
        /// A host's licence context, at design time or at run time, keeping the keys saved in it.
        /// </summary>
        protected class HostLicenseContext : LicenseContext
        {
            private readonly LicenseUsageMode m_mode;
            private readonly IServiceProvider m_services;
            public readonly Hashtable Keys = new Hashtable();

            public HostLicenseContext(LicenseUsageMode mode, IServiceProvider services)
            {
                this.m_mode = mode;
                this.m_services = services;
            }

            public override LicenseUsageMode UsageMode
            {
                get { return this.m_mode; }
            }

            public override object GetService(Type type)
            {
                return this.m_services == null ? null : this.m_services.GetService(type);
            }

            public override string GetSavedLicenseKey(Type type, Assembly resourceAssembly)
            {
                return (string)this.Keys[type];
            }

            public override void SetSavedLicenseKey(Type type, string key)
            {
                this.Keys[type] = key;
            }
        }

        protected LicenceEntryTest()
        {
            typeof(ELNEROWebLicenseProvider).GetField("m_type", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this.m_provider, typeof(WebExtender));
            this.m_saved = this.ReadRaw();
            this.RemoveEntry();
        }

        protected object Call(string method, params object[] args)
        {
            return typeof(ELNEROWebLicenseProvider).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.m_provider, args);
        }

        private string Path
        {
            get { return (string)this.Call("GetLicenceRegistryPath"); }
        }

        private object ReadRaw()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(this.Path);
            return key == null ? null : key.GetValue(null);
        }

        protected string[] ReadEntry()
        {
            object raw = this.ReadRaw();
            return raw == null ? null : (string[])this.Call("DecodeKeyString", raw);
        }

        protected void WriteEntry(string[] details)
        {
            this.Call("WriteRegistry", new object[] { details });
        }

        // Moves the entry's trial start back, changing nothing else
        protected void BackdateEntry(int days)
        {
            string[] entry = this.ReadEntry();
            entry[2] = DateTime.Now.AddDays(-days).ToShortDateString();
            this.WriteEntry(entry);
        }

        protected void RemoveEntry()
        {
            Registry.LocalMachine.DeleteSubKeyTree(this.Path, false);
        }

        public void Dispose()
        {
            LicenseManager.CurrentContext = this.m_savedContext;
            this.RemoveEntry();
            if (this.m_saved != null)
                Registry.LocalMachine.CreateSubKey(this.Path).SetValue(null, this.m_saved);
        }
    }
}
