/*
 * Runs a step wizard form for a model: initModel counts the model's steps from resource images
 * named by model, step and image number, and stores the int pointer it is given. Each time the
 * form becomes visible it loads the current step's images, and with more than one,
 * m_imageSlideTimer, whose Tick the designer wires to the next-image handler, cycles them every
 * 1.5 seconds. Previous, Next, Cancel or an expired countdown write a code through that pointer,
 * move m_currentStep, stop both timers and hide the form. initModel must run before any button is
 * clicked, since the handlers write through the pointer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;


namespace SkeletonCalibrationWizard
{
    public partial class SkeletonCalibrationWizardControl : System.Windows.Forms.Form
    {

        /// <summary>
        /// True while the per-second countdown runs; only ActiveCountDown changes it.
        /// </summary>
        bool m_countDownState;
        /// <summary>
        /// Seconds counted since the countdown was last started; a tick with a null sender resets
        /// it.
        /// </summary>
        int m_elapsedTime;
        /// <summary>
        /// Seconds allowed per step, set by SetTimeLimit; it stays 0 until then, so a started
        /// countdown would show 0 and end the step on its first timer tick.
        /// </summary>
        int m_timeLimit;
        /// <summary>
        /// Position in m_imageList of the shown image; -1 means no image, which makes both image
        /// buttons do nothing.
        /// </summary>
        int m_currentImageIndex;
        System.Collections.ArrayList m_imageList;
        /// <summary>
        /// Timer button image saved at construction and put back when the countdown stops; whether
        /// the button has an image is how a click tells that the countdown is off.
        /// </summary>
        System.Drawing.Image m_suppressImage;
        ResourceManager      m_imageResources;


        private System.Windows.Forms.PictureBox m_bigPicture;
        private System.Windows.Forms.Button m_previousButton;
        private System.Windows.Forms.Button m_nextButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Label m_errorText; //error message/ appears on right
        private System.Windows.Forms.PictureBox m_picture;
        /// <summary>
        /// Where button codes are written: 1 next, 2 previous, 3 next from the second-to-last step,
        /// 4 cancel, 5 next from the last step. It is null until initModel sets it.
        /// </summary>
        private unsafe int* m_pLastButtonClicked;
        /// <summary>
        /// 1-based step whose images are shown; the buttons never lower it below 1 nor raise it
        /// past m_totalNumberOfSteps.
        /// </summary>
        private int m_currentStep;
        private int m_totalNumberOfSteps;
        private System.Windows.Forms.TableLayoutPanel mainLayout;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Timer m_countDown;
        private System.Windows.Forms.Label m_mainText;
        private System.Windows.Forms.Button m_timerControl;
        private System.Windows.Forms.Label m_imageCountLabel;
        private System.Windows.Forms.Button m_nextImageButton;
        private System.Windows.Forms.Button m_previousImageButton;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Timer m_imageSlideTimer;
        private System.Windows.Forms.Label m_PointInfoStr;
        private int m_modelId;

        public unsafe SkeletonCalibrationWizardControl()
        {
            InitializeComponent();
            m_imageResources = new ResourceManager("SkeletonCalibrationWizard.ImageRessources", Assembly.GetExecutingAssembly());
            m_pLastButtonClicked = (int*)0;
            m_currentStep = 0;
            m_totalNumberOfSteps = 0;
            m_modelId = 0;

            m_elapsedTime = 0;
            m_countDownState = false;

            m_suppressImage = m_timerControl.Image;
            m_imageList = new System.Collections.ArrayList();
            m_currentImageIndex = -1;


            // Reparenting the transparent label onto the picture box makes its transparent
            // background show the image beneath, instead of the panel behind both.
            m_PointInfoStr.Parent = m_picture;
        }

        /// Configures the wizard for a particular model and keeps the location where
        /// the last clicked button is reported. Returns true if the model has steps.
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool initModel(int iModelId, int** ioLastClickedButton)
        {
            m_modelId = iModelId;
            // Counting probes the resources, so an unknown model gives 0 steps.
            m_totalNumberOfSteps = SkeletonCalibrationWizardGetNumberOfSteps(iModelId);
            m_currentStep = 1;
            updateStaticTexts();
            // Copies the pointer that ioLastClickedButton points at; later writes go to the int it
            // addresses, not to the caller's pointer variable.
            m_pLastButtonClicked = *ioLastClickedButton;
            return (m_totalNumberOfSteps > 0);
        }

        unsafe private void m_previousButton_Click(object A_0, EventArgs A_1)
        {
            *m_pLastButtonClicked = 2;
            // Previous on step 1 leaves the step at 1, yet still reports code 2 and hides the
            // form.
            if (m_currentStep > 1)
            {
                m_currentStep--;
            }
            m_imageSlideTimer.Stop();
            m_countDown.Stop();
            // Hiding raises OnVisibleChanged; the step's images load again when the form is next
            // shown.
            Visible = false;
        }

        unsafe private void m_nextButton_Click(object A_0, EventArgs A_1)
        {
            // The code depends on the step Next is leaving: with 4 steps, step 4 writes 5, step 3
            // writes 3, and steps 1 and 2 write 1.
            if (m_currentStep == m_totalNumberOfSteps)
            {
                *m_pLastButtonClicked = 5;
            }
            else
                if (m_currentStep == m_totalNumberOfSteps - 1)
                {
                    *m_pLastButtonClicked = 3;
                }
                else
                {
                    *m_pLastButtonClicked = 1;
                }
            // On the last step the index stays put, so showing the form again shows the same step.
            if (m_currentStep < m_totalNumberOfSteps)
            {
                m_currentStep++;
            }

            m_imageSlideTimer.Stop();
            m_countDown.Stop();
            Visible = false;
        }


        unsafe private void m_cancelButton_Click(object A_0, EventArgs A_1)
        {
            *m_pLastButtonClicked = 4;
            m_imageSlideTimer.Stop();
            m_countDown.Stop();
            Visible = false;
        }

        public void ActiveCountDown( [MarshalAs(UnmanagedType.U1)] bool onOff)
        {
            bool onOf = onOff;
            if (onOf == true)
            {
                m_countDownState = true;
                // A null sender resets the count to 0 and shows the full limit at once rather than
                // after the first one-second tick.
                m_countDown_Tick(null, null);
                m_countDown.Start();
                // Clearing the image lets the button text, the seconds left, show, and marks the
                // countdown as on for m_timerControl_Click.
                m_timerControl.Image = null;
            }
            else
            {
                m_countDownState = false;
                m_countDown.Stop();
                m_timerControl.Image = m_suppressImage;
            }
        }

        private void m_countDown_Tick(object A_0, EventArgs A_1)
        {
            // Counts the seconds of the step. The call from ActiveCountDown (null sender) starts the
            // count again. The timer button shows the seconds left while it has no image. At the
            // limit the step ends as if next had been clicked.
            if (A_0 == null)
            {
                m_elapsedTime = 0;
            }
            else
            {
                m_elapsedTime++;
            }
            m_timerControl.Text = (m_timeLimit - m_elapsedTime).ToString();
            // The null-sender call never ends the step, even with a limit of 0.
            if (A_0 != null && m_elapsedTime >= m_timeLimit)
            {
                // With the timer as sender, Next writes its code, stops both timers and hides the
                // form.
                m_nextButton_Click(A_0, A_1);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsActiveCountDown()
        {
            return m_countDownState;
        }

        public void SetTimeLimit(int timeLimit)
        {
            m_timeLimit = timeLimit;
        }

        /// Number of steps of a model: the steps whose first image is in the image resources.
        /// An unknown model has none.
        private int SkeletonCalibrationWizardGetNumberOfSteps(int modelId)
        {
            int steps = 0;
            // Probes Model{id}_Step1_1, Step2_1 and so on, stopping at the first step without a
            // first image, so a gap ends the count: images for steps 1, 2 and 4 give 2.
            while (stepImage(modelId, steps + 1, 1) != null)
            {
                steps++;
            }
            return steps;
        }

        // Image number index (from 1) of a step of a model, null if the step has no such image.
        private Image stepImage(int modelId, int step, int index)
        {
            // GetObject returns null for a missing name; a resource that is not an Image throws at
            // this cast.
            return (Image)m_imageResources.GetObject(string.Format("Model{0}_Step{1}_{2}", modelId, step, index));
        }

        private void updateStaticTexts()
        {
            m_previousButton.Text = "Previous";
            m_nextButton.Text = "Next";
            m_cancelButton.Text = "Cancel";
            // Replaces the designer's placeholder captions and empties the error label.
            m_errorText.Text = "";
        }

        // Each time the form is shown it loads the images of the current step, shows the first one
        // and starts the slideshow when there is more than one.
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                m_imageList.Clear();
                // Images are numbered from 1; loading stops at the first missing number.
                for (Image image; (image = stepImage(m_modelId, m_currentStep, m_imageList.Count + 1)) != null; )
                {
                    m_imageList.Add(image);
                }
                m_picture.Image = null;
                // From the last image, next wraps to the first one and shows it with its count.
                m_currentImageIndex = m_imageList.Count - 1;
                // With 3 images the index goes from 2 to (2+1)%3 = 0 and the label reads 1/3; with
                // none the index is -1, the call does nothing and the picture stays empty.
                m_nextImageButton_Click(null, null);
                // A single image needs no slideshow; setting Enabled here also restarts it after a
                // button stopped it.
                m_imageSlideTimer.Enabled = (m_imageList.Count > 1);
            }
        }

        private void mainLayout_Paint(object A_0, PaintEventArgs A_1)
        {    
        }

        private void m_mainText_Click(object A_0, EventArgs A_1)
        {
        
        }

        private void m_timerControl_Click(object A_0, EventArgs A_1)
        {
            // An image means the countdown is off, so the click starts it; otherwise the click
            // stops it.
            if (m_timerControl.Image != null)
            {
                ActiveCountDown(true);
            }
            else
            {
                ActiveCountDown(false);
            }
        }

        /// <summary>
        /// Also called by the slideshow timer, so unlike the previous-image handler it leaves the
        /// slideshow running.
        /// </summary>
        private void m_nextImageButton_Click(object sender, EventArgs e)
        {
            // The -1 guard keeps the modulo away from an empty list, where Count would be 0.
            if (m_currentImageIndex != -1)
            {
                m_currentImageIndex = (m_currentImageIndex + 1) % m_imageList.Count;
                m_imageCountLabel.Text = ((short)(m_currentImageIndex + 1)).ToString() + "/" + m_imageList.Count.ToString();
                m_picture.Image = (Image)m_imageList[m_currentImageIndex];
            }
        }

        private void m_previousImageButton_Click(object sender, EventArgs e)
        {
            if (m_currentImageIndex != -1)
            {
                // Going back by hand stops the slideshow until the form is shown again.
                m_imageSlideTimer.Stop();
                // Wraps from the first image to the last: with 3 images index 0 becomes 2 and the
                // label reads 3/3.
                if (--m_currentImageIndex < 0)
                {
                    m_currentImageIndex = m_imageList.Count - 1;
                }
                m_imageCountLabel.Text = ((short)(m_currentImageIndex + 1)).ToString() + "/" + m_imageList.Count.ToString();
                    m_picture.Image = (Image)m_imageList[m_currentImageIndex];
            }
        }

        private void m_imageCountLabel_Click(object A_0, EventArgs A_1)
        {
        }

        //adds text that is displayed while an image is being overlayed (top corner layout).
        public unsafe void SetImageInfoText(sbyte* str)
        {
            // str must point to a null-terminated byte string; the string constructor reads up to
            // that zero byte.
            m_PointInfoStr.Text = new string(str);
        }

        public void ShowImageInfoText([MarshalAs(UnmanagedType.U1)] bool onOff)
        {
            // The label sits over the picture, so showing it overlays its text on the image.
            m_PointInfoStr.Visible = onOff;
        }
    }
}
