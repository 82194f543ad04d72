using Allalio.Bf.Server.EntityManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    ///<summary>
    /// Контроллер с возможностью работы с кодом записи.
    ///</summary>
    public interface IBfcEntityCodeProvider
    {
        ///<summary>
        /// Строковый эквивалент кода записи.
        ///</summary>
        string Code { get; }
    }
}
