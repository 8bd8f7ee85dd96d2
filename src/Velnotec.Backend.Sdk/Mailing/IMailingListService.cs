/*
 * Declares the asynchronous mail operations the backend relies on: creating a contact, adding an
 * email to a list by ID, and sending signup or password-reset verification, address-in-use and PC
 * install emails.
 */
namespace Velnotec.Backend.Sdk.Mailing;

public interface IMailingListService
{
	Task CreateContactAsync(string email, string fullName);

	Task AddUserToMailingListAsync(string email, string mailingListId);

	Task SendEmailVerificationForSignupAsync(string email, string firstName, string verificationCode);

	Task SendEmailVerificationForPasswordResetAsync(string email, string firstName, string verificationCode);

	Task SendEmailAlreadyInUseAsync(string email, string firstName);
	
	Task SendDownloadAndInstallInstructionsPc(string email, string firstName,string lastName, string language);
}
