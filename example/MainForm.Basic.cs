using EvteTo.CustomControls;

namespace Example
{
   public partial class MainForm
   {
      private void AddBasicControls()
      {
         LoadingLabel loading = new LoadingLabel();
         AddBox("LoadingLabel", loading, 200, 60);
         loading.Loading = true;
      }
   }
}
