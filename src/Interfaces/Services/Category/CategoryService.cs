/*
 * Manages a category tree where each category created here sits under an active parent of the same
 * Type, one Level below it, with parents capped at MAX_LEVEL. Reads map entities to
 * CategoryResponse, and GetCategoryByIdWithChildrenAsync loads every category and nests the
 * requested one's descendants through the recursive BuildCategory. Create, update and restore all
 * take Level from the parent as parent.Level + 1, and categories without a ParentId cannot be
 * created, edited or deleted here. Soft delete only sets IsDeleted and saves through UpdateAsync,
 * while permanent delete removes the row. Both refuse while blocking children exist or while
 * transactions reference the category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrarex.Application.DTO.Category;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Exceptions;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Interfaces.Services.Category
{
    public class CategoryService : ICategoryService
    {
        /// <summary>
        /// Checked against the parent, not the child: a parent at Level 3 gives a child at Level 4,
        /// and a parent at Level 4 is rejected, so these paths never produce a Level above 4.
        /// </summary>
        private const int MAX_LEVEL = 4;

        private readonly ICategoryRepository _categoryRepository;
        /// <summary>
        /// Used only by the two delete paths, to refuse removing a category that transactions still
        /// point to.
        /// </summary>
        private readonly ITransactionRepository _transactionRepository;

        public CategoryService(ICategoryRepository categoryRepository, ITransactionRepository transactionRepository)
        {
            _categoryRepository = categoryRepository;
            _transactionRepository = transactionRepository;
        }

        public async Task<IEnumerable<CategoryResponse>> GetAllCategoriesAsync()
        {
            var categories = await _categoryRepository.GetAllAsync();

            return categories.Select(c => new CategoryResponse
            {
                Id = c.Id,
                Name = c.Name,
                Type = c.Type,
                ParentId = c.ParentId,
                Level = c.Level,
                IsDeleted = c.IsDeleted
            }).ToList();
        }

        /// <summary>
        /// Unlike GetAllCategoriesAsync there is no ToList, so the caller gets a deferred sequence
        /// that rebuilds the responses each time it is enumerated.
        /// </summary>
        public async Task<IEnumerable<CategoryResponse>> GetDeletedCategoriesAsync()
        {
            var categories = await _categoryRepository.GetDeletedAsync();

            return categories.Select(c => new CategoryResponse
            {
                Id = c.Id,
                Name = c.Name,
                Type = c.Type,
                ParentId = c.ParentId,
                Level = c.Level,
                IsDeleted = c.IsDeleted
            });
        }

        public async Task<CategoryResponse> GetCategoryByIdAsync(int id)
        {
            var category = await _categoryRepository.GetByIdAsync(id);

            // Errors here are plain Exceptions whose message is the ErrorType name, while
            // linked-data errors further down use UserFriendlyException.
            if (category == null)
                throw new Exception(ErrorType.NotFound.ToString());

            return new CategoryResponse
            {
                Id = category.Id,
                Name = category.Name,
                Type = category.Type,
                ParentId = category.ParentId,
                Level = category.Level,
                IsDeleted = category.IsDeleted
            };
        }

        public async Task<CategoryResponse> GetCategoryByIdWithChildrenAsync(int id)
        {
            // Loads the full set once so the subtree can be assembled in memory instead of
            // querying level by level.
            var categories = await _categoryRepository.GetAllAsync();

            if (categories.FirstOrDefault(c => c.Id == id) == null)
                throw new Exception(ErrorType.NotFound.ToString());

            var withChildren = categories.Select(c => new CategoryResponse
            {
                Id = c.Id,
                Name = c.Name,
                Type = c.Type,
                ParentId = c.ParentId,
                Level = c.Level,
                IsDeleted = c.IsDeleted
            }).ToList();

            // First cannot fail because existence was checked above. The returned node is the
            // mapped instance, while its descendants are fresh copies made by BuildCategory. For
            // ids 1 (no parent), 2 (parent 1) and 3 (parent 2), asking for 2 yields 2 with
            // Children [3 with Children empty].
            var category = withChildren.First(c => c.Id == id);
            category.Children = BuildCategory(withChildren, id);

            return category;
        }

        public async Task<CategoryResponse> CreateCategoryAsync(CategoryCreateRequest request)
        {
            //Para criar uma categoria o parentId é obrigatório
            if (!request.ParentId.HasValue)
                throw new Exception(ErrorType.InvalidData.ToString());

            // A ParentId that points at a missing row is reported as NotFound, but a deleted
            // parent is reported as InvalidData just below.
            var parent = await _categoryRepository.GetByIdAsync(request.ParentId.Value);

            if (parent == null)
                throw new Exception(ErrorType.NotFound.ToString());

            if (parent.IsDeleted)
                throw new Exception(ErrorType.InvalidData.ToString());

            if (parent.Level >= MAX_LEVEL)
                throw new Exception(ErrorType.InvalidData.ToString()); //Nível máximo atingido

            if (parent.Type != request.Type)
                throw new Exception(ErrorType.InvalidData.ToString()); //Tipo incompatível com o pai

            // Level is derived, never taken from the request: a parent at Level 2 gives Level 3.
            // Type equals the parent's because of the check above.
            var category = new Domain.Entities.Category
            {
                Name = request.Name,
                Type = request.Type,
                ParentId = request.ParentId,
                Level = parent.Level + 1,
                IsDeleted = false
            };

            var created = await _categoryRepository.CreateAsync(category);

            return new CategoryResponse
            {
                Id = created.Id,
                Name = created.Name,
                Type = created.Type,
                ParentId = created.ParentId,
                Level = created.Level,
                IsDeleted = created.IsDeleted
            };
        }

        public async Task<CategoryResponse> UpdateCategoryAsync(int id, CategoryUpdateRequest request)
        {
            // Children are loaded because a move is refused while any active child exists.
            var category = await _categoryRepository.GetByIdWithChildrenAsync(id);

            if (category == null)
                throw new Exception(ErrorType.NotFound.ToString());

            //Categorias raiz não podem ser alteradas
            if (!category.ParentId.HasValue)
                throw new Exception(ErrorType.InvalidData.ToString());

            //Atualiza o nome
            if (!string.IsNullOrWhiteSpace(request.Name))
                category.Name = request.Name;

            //Atualiza o pai, se informado e diferente do atual
            if (request.ParentId.HasValue && request.ParentId.Value != category.ParentId)
            {
                // Children's Level and Type are not recomputed on a move, so only categories whose
                // children are all deleted may change parent.
                if (category.Children.Any(c => !c.IsDeleted))
                    throw new Exception(ErrorType.InvalidData.ToString());

                var newParent = await _categoryRepository.GetByIdAsync(request.ParentId.Value);

                // A missing parent and a deleted parent both report NotFound here.
                if (newParent == null || newParent.IsDeleted)
                    throw new Exception(ErrorType.NotFound.ToString());

                // A category cannot be its own parent.
                if (newParent.Id == category.Id)
                    throw new Exception(ErrorType.InvalidData.ToString());

                if (newParent.Level >= MAX_LEVEL)
                    throw new Exception(ErrorType.InvalidData.ToString()); //Novo pai no limite do nível

                //Move para o novo pai mantendo a hierarquia válida
                category.ParentId = newParent.Id;
                // Unlike create, a move does not require matching types: the category takes the
                // new parent's Type.
                category.Type = newParent.Type;
                // Moving under a parent at Level 1 sets Level 2, whatever the old Level was.
                category.Level = newParent.Level + 1;
            }

            // A name-only change also saves through here. A ParentId equal to the current one
            // skips all move checks.
            var updated = await _categoryRepository.UpdateAsync(category);

            return new CategoryResponse
            {
                Id = updated.Id,
                Name = updated.Name,
                Type = updated.Type,
                ParentId = updated.ParentId,
                Level = updated.Level,
                IsDeleted = updated.IsDeleted
            };
        }

        //Soft delete - só permite se não tiver filhos ativos
        public async Task<bool> DeleteCategoryAsync(int id)
        {
            var category = await _categoryRepository.GetByIdWithChildrenAsync(id);

            // A missing category yields false instead of an exception, unlike the read methods.
            if (category == null)
                return false;

            //Categorias raiz não podem ser deletadas
            if(!category.ParentId.HasValue)
                throw new Exception(ErrorType.InvalidData.ToString());

            //Verifica se existem filhos ativos e bloqueia exclusão
            if (category.Children.Any(c => !c.IsDeleted))
                throw new Exception(ErrorType.InvalidData.ToString());

            // Bloqueia se houver lançamentos vinculados antes de tentar o soft delete.
            if (await _transactionRepository.ExistsByCategoryAsync(id))
                throw new UserFriendlyException(ErrorType.CannotDeleteResourceWithLinkedData);

            // Deleted children do not block this, only active ones do. The row stays, so
            // RestoreCategoryAsync can undo it.
            category.IsDeleted = true;
            await _categoryRepository.UpdateAsync(category);
            return true;
        }

        public async Task<bool> RestoreCategoryAsync(int id)
        {
            // Restore can only succeed if GetByIdAsync returns the soft-deleted row. A null here
            // returns false.
            var category = await _categoryRepository.GetByIdAsync(id);

            if (category == null)
                return false;

            // A category without a parent skips all checks and is simply undeleted.
            if (category.ParentId.HasValue)
            {
                var parent = await _categoryRepository.GetByIdAsync(category.ParentId.Value);
                // A deleted parent blocks the restore, so a deleted chain has to be restored from
                // the top down.
                if (parent == null || parent.IsDeleted || parent.Level >= MAX_LEVEL)
                    throw new Exception(ErrorType.InvalidData.ToString());

                // The parent may have moved since the delete, so type and level follow it again.
                category.Type = parent.Type;
                // Type and Level are recomputed from the parent: a parent now at Level 2 makes
                // this Level 3.
                category.Level = parent.Level + 1;
            }

            category.IsDeleted = false;
            await _categoryRepository.UpdateAsync(category);
            return true;
        }

        //Hard delete - só permite se não tiver filhos (ativos ou deletados)
        public async Task<bool> PermanentDeleteCategoryAsync(int id)
        {
            var category = await _categoryRepository.GetByIdWithChildrenAsync(id);

            if (category == null)
                return false;

            if (!category.ParentId.HasValue)
                throw new Exception(ErrorType.InvalidData.ToString());

            //Verifica se existem filhos (independente de estar deletado ou não)
            if (category.Children.Any())
                throw new Exception(ErrorType.InvalidData.ToString());

            // Bloqueia se houver lançamentos vinculados antes da exclusão física.
            if (await _transactionRepository.ExistsByCategoryAsync(id))
                throw new UserFriendlyException(ErrorType.CannotDeleteResourceWithLinkedData);

            // DeleteAsync takes a collection, so the single category is wrapped in a one-element
            // array. Unlike soft delete, even deleted children block this.
            await _categoryRepository.DeleteAsync(new[] { category });
            return true;
        }

        /// <summary>
        /// Each call scans the whole list for rows whose ParentId matches, then recurses on each
        /// match, so n categories cost about n full scans. The filter ignores IsDeleted, so deleted
        /// descendants are included. Recursion stops at categories that no row names as its parent.
        /// </summary>
        private static List<CategoryResponse> BuildCategory(List<CategoryResponse> categories, int? parentId)
        {
            return categories
                .Where(c => c.ParentId == parentId)
                .Select(c => new CategoryResponse
                {
                    Id = c.Id,
                    Name = c.Name,
                    Type = c.Type,
                    ParentId = c.ParentId,
                    Level = c.Level,
                    IsDeleted = c.IsDeleted,
                    Children = BuildCategory(categories, c.Id)
                })
                .ToList();
        }
    }
}
