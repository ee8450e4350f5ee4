/*
 * Creates, reads, updates and removes suppliers. Creation normalizes CnpjOrCpf, validates it by
 * its length as a CPF or a CNPJ, rejects a duplicate, and saves the supplier as active and not
 * deleted. Responses never carry IsDeleted. Updates overwrite only the fields the request sends as
 * non-null and never touch CnpjOrCpf or Status; Status is flipped only by ChangeStatusAsync. Soft
 * and permanent delete both refuse while transactions reference the supplier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrarex.Application.DTO.Supplier;
using Melrarex.Application.Utils;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Exceptions;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Interfaces.Services.Supplier
{
    public class SupplierService : ISupplierService
    {
        private readonly ISupplierRepository _supplierRepository;
        private readonly ITransactionRepository _transactionRepository;

        public SupplierService(ISupplierRepository supplierRepository, ITransactionRepository transactionRepository)
        {
            _supplierRepository = supplierRepository;
            _transactionRepository = transactionRepository;
        }

        public async Task<SupplierResponse> CreateSupplierAsync(SupplierCreateRequest request)
        {
            // Null, empty or blank input fails as BadRequest before normalization, so the length
            // checks below never see it.
            if (string.IsNullOrWhiteSpace(request.CnpjOrCpf))
            {
                throw new Exception(ErrorType.BadRequest.ToString()); //CPF ou CNPJ obrigatório
            }

            // The normalized form is the one validated, looked up for duplicates, and stored.
            string document = CnpjNormalize.cnpjNormalizeRegex(request.CnpjOrCpf);

            // Length picks the rule: 11 characters go to the CPF check and 14 to the CNPJ check.
            // Any other length, for example 13, fails as InvalidCpfCnpj without checking digits.
            if (document.Length == 11)
            {
                if (!CpfNormalize.IsValid(document))
                {
                    throw new Exception(ErrorType.InvalidCpfCnpj.ToString());
                }
            }
            else if (document.Length == 14)
            {
                if (!CnpjNormalize.IsValid(document))
                {
                    throw new Exception(ErrorType.InvalidCpfCnpj.ToString());
                }
            }
            else
            {
                throw new Exception(ErrorType.InvalidCpfCnpj.ToString());
            }

            if (await _supplierRepository.GetByCnpjOrCpfAsync(document) is not null)
            {
                // Unlike the other errors, this message is a literal sentence rather than an
                // ErrorType name.
                throw new Exception("Já existe um fornecedor cadastrado com este CNPJ ou CPF.");
            }

            // New suppliers always start active (Status true) and not deleted.
            var supplier = new Domain.Entities.Supplier
            {
                Name = request.Name,
                CnpjOrCpf = document,
                Description = request.Description,
                Phone = request.Phone,
                AccountNumber = request.AccountNumber,
                Agency = request.Agency,
                Bank = request.Bank,
                Status = true,
                IsDeleted = false
            };

            Domain.Entities.Supplier createdSupplier = await _supplierRepository.CreateAsync(supplier);

            return new SupplierResponse
            {
                Id = createdSupplier.Id,
                Name = createdSupplier.Name,
                CnpjOrCpf = createdSupplier.CnpjOrCpf,
                Description = createdSupplier.Description,
                Phone = createdSupplier.Phone,
                AccountNumber = createdSupplier.AccountNumber,
                Agency = createdSupplier.Agency,
                Bank = createdSupplier.Bank,
                Status = createdSupplier.Status
            };
        }

        public async Task<List<SupplierResponse>> GetAllSuppliersAsync()
        {
            List<Domain.Entities.Supplier> suppliers = await _supplierRepository.GetAllAsync();

            return suppliers.Select(s => new SupplierResponse
            {
                Id = s.Id,
                Name = s.Name,
                CnpjOrCpf = s.CnpjOrCpf,
                Description = s.Description,
                Phone = s.Phone,
                AccountNumber = s.AccountNumber,
                Agency = s.Agency,
                Bank = s.Bank,
                Status = s.Status
            }).ToList();
        }

        public async Task<List<SupplierResponse>> GetDeletedSuppliersAsync()
        {
            List<Domain.Entities.Supplier> suppliers = await _supplierRepository.GetDeletedAsync();

            return suppliers.Select(s => new SupplierResponse
            {
                Id = s.Id,
                Name = s.Name,
                CnpjOrCpf = s.CnpjOrCpf,
                Description = s.Description,
                Phone = s.Phone,
                AccountNumber = s.AccountNumber,
                Agency = s.Agency,
                Bank = s.Bank,
                Status = s.Status
            }).ToList();
        }

        public async Task<SupplierResponse> GetSupplierByIdAsync(int id)
        {
            Domain.Entities.Supplier? supplier = await _supplierRepository.GetByIdAsync(id);

            if (supplier is null)
            {
                // A missing supplier throws here, whereas the status, restore and delete methods
                // return false instead.
                throw new Exception(ErrorType.NotFound.ToString());
            }

            return new SupplierResponse
            {
                Id = supplier.Id,
                Name = supplier.Name,
                CnpjOrCpf = supplier.CnpjOrCpf,
                Description = supplier.Description,
                Phone = supplier.Phone,
                AccountNumber = supplier.AccountNumber,
                Agency = supplier.Agency,
                Bank = supplier.Bank,
                Status = supplier.Status
            };
        }

        public async Task<List<SupplierResponse>> GetSupplierByNameAsync(string name)
        {
            // How names match is decided by the repository; this only maps whatever it returns.
            List<Domain.Entities.Supplier> suppliers = await _supplierRepository.GetByNameAsync(name);

            return suppliers.Select(s => new SupplierResponse
            {
                Id = s.Id,
                Name = s.Name,
                CnpjOrCpf = s.CnpjOrCpf,
                Description = s.Description,
                Phone = s.Phone,
                AccountNumber = s.AccountNumber,
                Agency = s.Agency,
                Bank = s.Bank,
                Status = s.Status
            }).ToList();
        }

        public async Task<SupplierResponse> UpdateSupplierAsync(int id, SupplierUpdateRequest request)
        {
            Domain.Entities.Supplier? supplier = await _supplierRepository.GetByIdAsync(id);

            if (supplier is null)
            {
                throw new Exception(ErrorType.NotFound.ToString());
            }

            // ?? keeps the old value only when a field is null. An empty string is not null, so it
            // does overwrite, unlike the whitespace check in category updates.
            supplier.Name = request.Name ?? supplier.Name;
            supplier.Description = request.Description ?? supplier.Description;
            supplier.Phone = request.Phone ?? supplier.Phone;
            supplier.AccountNumber = request.AccountNumber ?? supplier.AccountNumber;
            supplier.Agency = request.Agency ?? supplier.Agency;
            supplier.Bank = request.Bank ?? supplier.Bank;

            Domain.Entities.Supplier updatedSupplier = await _supplierRepository.UpdateAsync(supplier);

            return new SupplierResponse
            {
                Id = updatedSupplier.Id,
                Name = updatedSupplier.Name,
                CnpjOrCpf = updatedSupplier.CnpjOrCpf,
                Description = updatedSupplier.Description,
                Phone = updatedSupplier.Phone,
                AccountNumber = updatedSupplier.AccountNumber,
                Agency = updatedSupplier.Agency,
                Bank = updatedSupplier.Bank,
                Status = updatedSupplier.Status
            };
        }

        public async Task<bool> ChangeStatusAsync(int id)
        {
            Domain.Entities.Supplier? supplier = await _supplierRepository.GetByIdAsync(id);

            if (supplier is null)
            {
                return false;
            }

            // A plain toggle: calling it twice returns the original Status. It does not look at
            // IsDeleted.
            supplier.Status = !supplier.Status;
            await _supplierRepository.UpdateAsync(supplier);
            return true;
        }

        public async Task<bool> RestoreSupplierAsync(int id)
        {
            Domain.Entities.Supplier? supplier = await _supplierRepository.GetByIdAsync(id);

            if (supplier is null)
            {
                return false;
            }

            // No state check: a supplier that is not deleted is just saved again. Restoring does
            // not change Status.
            supplier.IsDeleted = false;
            await _supplierRepository.UpdateAsync(supplier);
            return true;
        }

        public async Task<bool> DeleteSupplierAsync(int id)
        {
            Domain.Entities.Supplier? supplier = await _supplierRepository.GetByIdAsync(id);

            if (supplier is null)
            {
                return false;
            }

            // Checked before the flag is set, so a supplier with linked transactions stays
            // undeleted.
            if (await _transactionRepository.ExistsBySupplierAsync(id))
            {
                throw new UserFriendlyException(ErrorType.CannotDeleteResourceWithLinkedData);
            }

            supplier.IsDeleted = true;
            await _supplierRepository.UpdateAsync(supplier);
            return true;
        }

        public async Task<bool> PermanentDeleteSupplierAsync(int id)
        {
            Domain.Entities.Supplier? supplier = await _supplierRepository.GetByIdAsync(id);

            if (supplier is null)
            {
                return false;
            }

            if (await _transactionRepository.ExistsBySupplierAsync(id))
            {
                throw new UserFriendlyException(ErrorType.CannotDeleteResourceWithLinkedData);
            }

            // Returns the repository's own result, so false can come from here as well as from a
            // missing supplier. Unlike soft delete, this removes the row.
            return await _supplierRepository.DeleteAsync(id);
        }
    }
}
