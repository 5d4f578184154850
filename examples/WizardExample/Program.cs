// Host of the skeleton calibration wizard: shows the wizard for the model given on the command
// line and prints the code of each button the user clicks (1 next, 2 previous, 3 next at the step
// before last, 4 cancel, 5 finish) until the user cancels, finishes or closes the window.
using System;
using System.Runtime.InteropServices;
using SkeletonCalibrationWizard;

static class WizardExample
{
    [STAThread]
    static unsafe int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: WizardExample <model>");
            return 2;
        }
        var wizard = new SkeletonCalibrationWizardControl();
        // The wizard writes the code into this int, so it must stay at one address.
        int* lastClicked = (int*)Marshal.AllocHGlobal(sizeof(int));
        if (!wizard.initModel(int.Parse(args[0]), &lastClicked))
        {
            Console.Error.WriteLine("unknown model " + args[0]);
            return 1;
        }
        wizard.SetTimeLimit(10);
        wizard.ShowImageInfoText(false);
        do
        {
            *lastClicked = 0;
            // A countdown the user started goes on at the next step.
            if (wizard.IsActiveCountDown())
            {
                wizard.ActiveCountDown(true);
            }
            wizard.ShowDialog();
            Console.WriteLine(*lastClicked);
        } while (*lastClicked >= 1 && *lastClicked <= 3);
        return 0;
    }
}
