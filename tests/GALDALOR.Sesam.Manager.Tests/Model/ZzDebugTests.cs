using System;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using Xunit;
using Xunit.Abstractions;
namespace GALDALOR.Sesam.Manager.Tests.Model
{
    [Collection("Model")]
    public class ZzDebugTests
    {
        private readonly ModelFixture _fixture; private readonly ITestOutputHelper _out;
        public ZzDebugTests(ModelFixture fixture, ITestOutputHelper o) { _fixture = fixture; _out = o; }
        [Fact]
        public void Dbg()
        {
            var sestra = _fixture.AddActivity<SestraActivity>(_fixture.CreateJob(), "SestraActivity1");
            _out.WriteLine("[" + sestra.CommandLine + "] [" + sestra.ExecutablePath + "] " + sestra.ProgramVersion);
            sestra.ProgramVersion = new GALDALOR.Sesam.Manager.Model.Version(VersionType.Latest);
            _out.WriteLine("[" + sestra.CommandLine + "] [" + sestra.ExecutablePath + "] " + sestra.ProgramVersion + sestra.CurrentVersionDescription);
            sestra.ProgramVersion = new GALDALOR.Sesam.Manager.Model.Version(VersionType.Default);
            _out.WriteLine("[" + sestra.CommandLine + "] [" + sestra.ExecutablePath + "] " + sestra.ProgramVersion + sestra.CurrentVersionDescription);
            sestra.BuildCommandLine();
            _out.WriteLine("[" + sestra.CommandLine + "]");
            var m = typeof(SesamActivity).GetMethod("GetCommandLineArgs", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
            _out.WriteLine("args [" + m.Invoke(sestra, new object[]{false}) + "]");
        }
    }
}
