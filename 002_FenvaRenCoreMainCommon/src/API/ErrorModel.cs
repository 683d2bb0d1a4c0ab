/*
 * Holds error messages together with their count and a joined text form. ApiResult treats a null
 * model, or a count of zero, as success.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenvaRen.Core.MainCommon.API
{
    public class ErrorModel
    {
        public int ErrorsNumber { get; set; }

        public List<string> Messages { get; set; }

        public string MessagesString { get; set; }

        public ErrorModel()
        {
            this.ErrorsNumber = 0;
            this.Messages = new List<string>();
            this.MessagesString = string.Empty;
        }

        public ErrorModel(string errorMessage)
        {
            this.Messages = new List<string>() { errorMessage };
            this.ErrorsNumber = 1;
            this.MessagesString = errorMessage;
        }

        /// <summary>
        /// The count comes from the copied list, so an empty sequence gives 0 and MessagesString
        /// stays null. For example, ["a","b"] gives ErrorsNumber 2 and MessagesString "a | b".
        /// </summary>
        public ErrorModel(IEnumerable<string> errorMessages)
        {
            this.Messages = errorMessages.ToList();
            this.ErrorsNumber = this.Messages.Count();
            if (this.ErrorsNumber > 0)
            {
                this.MessagesString = string.Join(" | ", errorMessages.ToArray());
            }
        }

        /// <summary>
        /// This overload and the next one update Messages and ErrorsNumber, but leave
        /// MessagesString as the constructor set it.
        /// </summary>
        public void Add(string errorMessage)
        {
            this.Messages.Add(errorMessage);
            this.ErrorsNumber++;
        }

        public void Add(IEnumerable<string> errorMessages)
        {
            this.Messages.AddRange(errorMessages);
            // The count is taken again from the whole list, so it also covers the messages added
            // earlier.
            this.ErrorsNumber = this.Messages.Count();
        }
    }
}
