using jalvoLor;

namespace twLM;

/// <summary>Makes the view model of each CurrentLicenseView that loads.</summary>
public class CurrentLicenseViewModelFactory(ITWLicManager lm)
{
    public ICurrentLicenseViewModel Create() => new CurrentLicenseViewModel(lm);
}
