/*
 * Checks three things: that the service factory caches, registers and resets services; that the
 * session service reports start and pause; and that the misc service keeps and reports the
 * fontanelle and liver state. The store-backed services follow the same pattern: hook the events,
 * call Initialize, write, then replay with TriggerEventsWithInitialState.
 */
using System;
using System.Collections.Generic;
using SimulatorApi;
using SimulatorService;
using Xunit;

// The services share process-wide singletons (the shared parameters, the session, the server
// folder), so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SessionTests
{
    private readonly SimulatorParameters parameters = new SimulatorParameters();

    [Fact]
    public void FactoryCreatesOnceRegistersAndResets()
    {
        // Reset clears any service that an earlier test left in the shared singleton.
        var factory = SimulatorServiceFactory.Instance;
        factory.Reset();
        // GetService creates a service on first use and returns that same instance afterwards.
        var first = factory.GetService<AirwayService>();
        Assert.Same(first, factory.GetService<AirwayService>());

        var registered = new AirwayService(parameters);
        // A registered instance replaces the cached one, and registering null throws.
        factory.RegisterService(registered);
        Assert.Same(registered, factory.GetService<AirwayService>());
        Assert.Throws<ArgumentNullException>(() => factory.RegisterService<AirwayService>(null));

        // After Reset a new instance is created instead of the registered one being returned.
        factory.Reset();
        Assert.NotSame(registered, factory.GetService<AirwayService>());
    }

    [Fact]
    public void SessionReportsStartAndPause()
    {
        var service = new SessionService(parameters);
        var started = new List<bool>();
        var paused = new List<bool>();
        service.SimulationStartChanged += started.Add;
        service.SimulationPauseChanged += paused.Add;
        service.Initialize();

        // Each write raises its event once and the replay raises both again, which gives two trues
        // each; EnableAutomaticMode set to true makes IsPatientCase true.
        parameters.Write(ParameterName.StartedSimulation, true);
        parameters.Write(ParameterName.PauseSimulation, true);
        parameters.Write(ParameterName.EnableAutomaticMode, true);
        service.TriggerEventsWithInitialState();

        Assert.Equal(new[] { true, true }, started);
        Assert.Equal(new[] { true, true }, paused);
        Assert.True(service.IsPatientCase);
        Assert.True(service.IsSimulationPaused);
    }

    [Fact]
    public void MiscSetsAndReportsFontanelleAndLiver()
    {
        var service = new MiscService(parameters);
        var fontanelle = new List<bool>();
        var liver = new List<bool>();
        service.FontanelleChanged += fontanelle.Add;
        service.EnlargedLiverChanged += liver.Add;
        service.Initialize();

        service.SetFontanelleIsFull(true);
        service.SetEnlargedLiver(true);
        service.SetEnlargedLiver(false);
        // The replay adds the current values after the setters' events: fontanelle true, true and
        // liver true, false, false.
        service.TriggerEventsWithInitialState();

        Assert.True(service.FontanelleIsFull);
        Assert.False(service.EnlargedLiver);
        Assert.Equal(new[] { true, true }, fontanelle);
        Assert.Equal(new[] { true, false, false }, liver);
    }
}
