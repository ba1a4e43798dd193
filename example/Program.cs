using System;
using System.Linq;
using NetClientLib;
using SimulatorApi;
using SimulatorService;
using Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;

/// <summary>
/// The caller's part: services on the shared parameters, listeners that print, and changes made
/// by the instructor and by the simulator.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // Whoever connects to the simulator sets the manikin's type.
        SessionManager.get().ManikinType = ManikinNameEnum.SimMan3G;
        SimulatorParameters simulator = SimulatorApi.SimulatorApi.Parameters;

        var airway = SimulatorServiceFactory.Instance.GetService<AirwayService>();
        var circulation = new CirculationService();
        var secretions = new SecretionService();
        airway.AirwayIssueChange += issue => Console.WriteLine($"Airway: tongue edema {issue.tongueEdema} %");
        airway.RespRateChange += rate => Console.WriteLine($"Respiratory rate: {rate} / min");
        circulation.PulsesChanged += (sender, pulses, limited) =>
            Console.WriteLine($"Pulses: neck {pulses.PulseNeck}, central {pulses.PulseCentral}");
        secretions.SecretionsChanged += (sender, s) =>
            Console.WriteLine($"Secretions: mouth {s.SecretionMouthEnabled}, sweat {s.SecretionSweatEnabled}");
        airway.SetupParameters();
        circulation.Initialize();
        secretions.Initialize();

        // The instructor sets values through the services...
        circulation.SetPulseVariable(AllResponsesEnum.PulseNeck, PulseEnum.Weak);
        airway.TongueEdemaParam = 50;
        secretions.SetSecretionValues(mouthEnabled: true, sweatAmount: 2);
        // ...and the simulator changes them on its side.
        simulator.Write(ParameterName.RespRate, 24.0);
        simulator.Write(ParameterName.PulseCentral, "Strong");

        Console.WriteLine("Convulsion types: " + string.Join(", ",
            ConvulsionService.GetSupportedConvulsionTypes(ManikinNameEnum.SimMan3G).Select(type => type.Key)));
        Console.WriteLine("Scenario sounds: " + string.Join(", ", new SoundService().ListScenarioSoundFiles()));
    }
}
