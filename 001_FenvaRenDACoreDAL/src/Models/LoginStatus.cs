/*
 * Three login outcomes: invalid credentials, general failure or success.
 */
namespace FenvaRen.DA.Core.DAL.Models
{
    public enum LoginStatus
    {
        UsernameOrPasswordNotValid,
        Fail,
        Success
    };
}
