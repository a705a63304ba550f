/*
 * Points the registration client at the configured URL if the key is set, otherwise under
 * WebServerUrl, then applies proxy setup.
 */
namespace Solveto.Web.Services.Corp {
    public class Reg : Solveto.RegSvc.RegSvc {
        public Reg() {
            string overrideUrl = Redir.GetConfig("Solveto.RegSvc.Url", null);
            if (overrideUrl != null) {
                base.Url = overrideUrl;
            } else {
                base.Url = Redir.WebServerUrl + "Regist/RegSvc.asmx";
            }
            Solveto.Net.DefaultProxy.Initialize(this);
        }
    }
}
