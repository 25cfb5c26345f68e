using System;
using System.Drawing;
using System.Windows.Forms;

namespace DbAdmin
{
  /// <summary>
  /// A PictureBox that animates its image (e.g. an animated GIF) between Start and Stop
  /// </summary>
  public class AnimatedPictureBox : PictureBox
  {
    #region Private fields
    private bool mAnimating;
    #endregion

    #region Public methods
    /// <summary>
    /// Sets the image to show
    /// </summary>
    /// <param name="image">Image, animated or not</param>
    public void SetImage(Image image)
    {
      Stop();
      Image = image;
    }

    /// <summary>
    /// Starts animating the image
    /// </summary>
    public void Start()
    {
      if (!mAnimating && Image != null)
      {
        ImageAnimator.Animate(Image, OnFrameChanged);
        mAnimating = true;
      }
    }

    /// <summary>
    /// Stops animating the image
    /// </summary>
    public void Stop()
    {
      if (mAnimating)
      {
        ImageAnimator.StopAnimate(Image, OnFrameChanged);
        mAnimating = false;
      }
    }
    #endregion

    #region Protected methods
    protected override void OnPaint(PaintEventArgs pe)
    {
      if (mAnimating)
      {
        ImageAnimator.UpdateFrames(Image);
      }
      base.OnPaint(pe);
    }
    #endregion

    #region Private methods
    private void OnFrameChanged(object sender, EventArgs e)
    {
      Invalidate();
    }
    #endregion
  }
}
